/*
 * Holds one DLC's numeric ID, a localisation key for its title built from that ID, a lock state
 * that starts as Locked, and an offer ID that is set after construction through SetOfferID.
 */
using CalteRia.System.Helper;
using CalteRia.System.Localisation;
using Paris.System.Input;

namespace CalteRia.System.DLC
{
    public class DLCInfo
    {
        private LocID _title = null;
        public LocID Title
        {
            get { return _title; }
        }

        public int ID 
        {
            get;
        } = 0;

        public DLCInfo(int id)
        {   
            ID = id;
            // For id 3 the title key is "mnuDLCTitle3".
            _title = new LocID("mnuDLCTitle" + id.ToString());
        }

        public LockState State
        {
            get;
            set;
        } = LockState.Locked;
        
        public void UpdateState()
        {   
            
        }
        
        public string OfferID { get; private set; }
        
        public void SetOfferID(string offer)
        {
            OfferID = offer;
        }
    }
}
