/*
 * Holds the selected application and participant, each as an index plus two ids, and a restart
 * request.
 */
using System;

namespace pelvovo.RemoteMedia
{
    interface ICollaborationUser
    {
        int SelectedIndex { get; set; }
        int ApplicationId { get; set; }
        int ApplicationInd { get; set; }
        
        int SelectedPartIndex { get; set; }
        int ParticipantId { get; set; }
        int ParticipantConf { get; set; }
        
        void NeedRestart();
    }
}
