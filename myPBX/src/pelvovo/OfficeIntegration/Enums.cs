/*
 * Turns a text name back into a value of one of three enums, MISTATUS, AVAILABILITY or
 * CALENDAR_STATE, by comparing the input with each member's ToString name in turn and returning
 * the first match. Each method checks only its own enum's members. It throws CustomException with
 * E_UNEXPECTED when nothing matches. The methods are static, share no state and can be called in
 * any order.
 */
namespace pelvovo.OfficeIntegration
{
    /// <summary>
    /// Only static helpers, so no instance or setup is needed before calling them.
    /// </summary>
    class Enums
    {

        /// <summary>
        /// Matches the exact enum name, case-sensitive; any other text, including null, throws
        /// E_UNEXPECTED.
        /// </summary>
        public static MISTATUS GetStatus(string status)
        {
            // String == is an ordinal comparison, so "ONLINE" returns at the ONLINE check below
            // while "Online" matches nothing. Null equals no name, so it falls through to the
            // throw.
            if (status == MISTATUS.ALLOW_URGENT_INTERRUPTIONS.ToString())
                return MISTATUS.ALLOW_URGENT_INTERRUPTIONS;
            if (status == MISTATUS.AWAY.ToString())
                return MISTATUS.AWAY;
            if (status == MISTATUS.BE_RIGHT_BACK.ToString())
                return MISTATUS.BE_RIGHT_BACK;
            if (status == MISTATUS.BUSY.ToString())
                return MISTATUS.BUSY;
            if (status == MISTATUS.CUSTOM.ToString())
                return MISTATUS.CUSTOM;
            if (status == MISTATUS.DO_NOT_DISTURB.ToString())
                return MISTATUS.DO_NOT_DISTURB;
            if (status == MISTATUS.IN_A_CONFERENCE.ToString())
                return MISTATUS.IN_A_CONFERENCE;
            if (status == MISTATUS.IN_A_MEETING.ToString())
                return MISTATUS.IN_A_MEETING;
            if (status == MISTATUS.INVISIBLE.ToString())
                return MISTATUS.INVISIBLE;
            if (status == MISTATUS.LOCAL_CONNECTING_TO_SERVER.ToString())
                return MISTATUS.LOCAL_CONNECTING_TO_SERVER;
            if (status == MISTATUS.LOCAL_DISCONNECTING_FROM_SERVER.ToString())
                return MISTATUS.LOCAL_DISCONNECTING_FROM_SERVER;
            if (status == MISTATUS.LOCAL_FINDING_SERVER.ToString())
                return MISTATUS.LOCAL_FINDING_SERVER;
            if (status == MISTATUS.LOCAL_SYNCHRONIZING_WITH_SERVER.ToString())
                return MISTATUS.LOCAL_SYNCHRONIZING_WITH_SERVER;
            if (status == MISTATUS.MAY_BE_AVAILABLE.ToString())
                return MISTATUS.MAY_BE_AVAILABLE;
            if (status == MISTATUS.OFFLINE.ToString())
                return MISTATUS.OFFLINE;
            if (status == MISTATUS.ON_THE_PHONE.ToString())
                return MISTATUS.ON_THE_PHONE;
            if (status == MISTATUS.ONLINE.ToString())
                return MISTATUS.ONLINE;
            if (status == MISTATUS.OUT_OF_OFFICE.ToString())
                return MISTATUS.OUT_OF_OFFICE;
            if (status == MISTATUS.OUT_TO_LUNCH.ToString())
                return MISTATUS.OUT_TO_LUNCH;
            if (status == MISTATUS.UNKNOWN.ToString())
                return MISTATUS.UNKNOWN;
            // This is the only exit for unmatched text. Callers must catch CustomException; no
            // default value is ever returned.
            throw new CustomException(MSG_ERRORS.E_UNEXPECTED);
        }

        /// <summary>
        /// Only these six values are accepted; anything else throws E_UNEXPECTED.
        /// </summary>
        public static AVAILABILITY GetAvailability(string availability)
        {
            // The same text can be valid in several methods: "AWAY" gives AVAILABILITY.AWAY here
            // but MISTATUS.AWAY from GetStatus, depending on which method is called.
            if (availability == AVAILABILITY.APPEAR_OFFLINE.ToString())
                return AVAILABILITY.APPEAR_OFFLINE;
            if (availability == AVAILABILITY.AVAILABLE.ToString())
                return AVAILABILITY.AVAILABLE;
            if (availability == AVAILABILITY.AWAY.ToString())
                return AVAILABILITY.AWAY;
            if (availability == AVAILABILITY.BE_RIGHT_BACK.ToString())
                return AVAILABILITY.BE_RIGHT_BACK;
            if (availability == AVAILABILITY.BUSY.ToString())
                return AVAILABILITY.BUSY;
            if (availability == AVAILABILITY.DO_NOT_DISTURB.ToString())
                return AVAILABILITY.DO_NOT_DISTURB;
            // For example, "ONLINE" parses in GetStatus but reaches this throw here.
            throw new CustomException(MSG_ERRORS.E_UNEXPECTED);
        }

        /// <summary>
        /// Exact, case-sensitive name match; unknown text throws E_UNEXPECTED.
        /// </summary>
        public static CALENDAR_STATE GetCalendarState(string state)
        {
            if (state == CALENDAR_STATE.BUSY.ToString())
                return CALENDAR_STATE.BUSY;
            if (state == CALENDAR_STATE.FREE.ToString())
                return CALENDAR_STATE.FREE;
            if (state == CALENDAR_STATE.NOT_AVAILABLE.ToString())
                return CALENDAR_STATE.NOT_AVAILABLE;
            // This name has no underscore, so "NOT_WORKING" misses this check and throws below.
            if (state == CALENDAR_STATE.NOTWORKING.ToString())
                return CALENDAR_STATE.NOTWORKING;
            if (state == CALENDAR_STATE.OUT_OF_OFFICE.ToString())
                return CALENDAR_STATE.OUT_OF_OFFICE;
            if (state == CALENDAR_STATE.TENTATIVE.ToString())
                return CALENDAR_STATE.TENTATIVE;
            // Reached for null, empty or misspelled state text.
            throw new CustomException(MSG_ERRORS.E_UNEXPECTED);
        }

    }

}
