/*
 * Holds GUID strings for the COM class, interface and event identifiers of the Office integration,
 * with class ids first and interface and event ids after. PreMessageLoop parses
 * UCOfficeIntegrationClassId into a Guid and registers the class factory under it. Most of these
 * ids are near-identical, so each one must stay exactly as written.
 */
namespace pelvovo.OfficeIntegration
{
    public class Guids
    {
        //Brokerix interfaces
        public const string UCOfficeIntegrationClassId = "FC909D20-71DF-4C40-8433-024AFF661D38";
        public const string MessengerServiceClassId = "7B7C233F-B3A7-463D-BAEA-9FA352F1BDA4";
        public const string MessengerServicesClassId = "1909C7FD-124F-4E13-B55B-5D661A5E8270";
        public const string MessengerContactClassId = "2AAA3B47-9926-40A0-AD4C-F4A8E593D4FC";
        public const string MessengerContactsClassId = "0A6801D3-D120-48AB-A52A-EB9C9DC7A738";
        
        // Outlook
        public const string UCOfficeIntegrationInterfaceId = "6A222195-F65E-467F-8F77-EB180BD85288";
        public const string UCOfficeIntegrationEventsId = "8C9B6953-33CC-4A04-9DA4-F71AE79DA0C0";
        
        public const string MessengerAdvancedInterfaceId = "DA0635E8-09AF-480C-88B2-AA9FA1D9DB27";
        /// <summary>
        /// The Messenger, Messenger2 and Messenger3 ids differ only in the sixth character of the
        /// first group, so a one-character slip here would silently turn one id into another.
        /// </summary>
        public const string MessengerInterfaceId = "D50C3186-0F89-48F8-B204-3604629DEE10";
        public const string Messenger2InterfaceId = "D50C3286-0F89-48F8-B204-3604629DEE10";
        public const string Messenger3InterfaceId = "D50C3386-0F89-48F8-B204-3604629DEE10";
        public const string MessengerEventsId = "C9A6A6B6-9BC1-43A5-B06B-E58874EEBC96";

        public const string MessengerContactInterfaceId = "E7479A0F-BB19-44A5-968F-6F41D93EE0BC";
        public const string MessengerContactAdvancedInterfaceId = "086F69C0-2FBD-46B3-BE50-EC401AB86099";

        /// <summary>
        /// This id differs from MessengerContactInterfaceId only in the last character of the first
        /// group. MessengerServicesInterfaceId and MessengerServiceInterfaceId below differ in the
        /// same way.
        /// </summary>
        public const string MessengerContactsInterfaceId = "E7479A0D-BB19-44A5-968F-6F41D93EE0BC";
        public const string MessengerServiceInterfaceId = "2E50547C-A8AA-4F60-B57E-1F414711007B";
        public const string MessengerServicesInterfaceId = "2E50547B-A8AA-4F60-B57E-1F414711007B";

    }
}
