/*
 * Declares callbacks from a collaboration preview: closing, starting or stopping application
 * sharing, color depth, selection updates and giving or taking participant control.
 */
namespace pelvovo.RemoteMedia
{
    public interface ICollaborationPreviewUser
    {
        void CollaborationPreviewClose();
        void startSharingApplication(int id, int d_ind, bool colors256);
        void stopSharingApplication(int id, int d_ind);
        void changePngColors(bool colors256);
        void updateApplicationId(int selInd, int id, int ind);
        void updateParticipantId(int selInd, int id, int conf);
        void giveControlParticipant(int id, int conf);
        void takeControlParticipant(int id, int conf);
    }
}
