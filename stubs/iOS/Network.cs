// Stand-in for the Network framework of the iOS host: a Bonjour browser as iOSServices uses it to
// trigger the local network permission. No permission is needed on this machine: a started browser
// is ready at once (it browses nothing), a cancelled one reports cancelled.
using System;
using CoreFoundation;

namespace Network
{
    public enum NWBrowserState
    {
        Invalid = 0,
        Ready = 1,
        Failed = 2,
        Cancelled = 3,
    }

    public class NWError
    {
        internal NWError(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public override string ToString() => Description;
    }

    public class NWParameters
    {
        public bool IncludePeerToPeer { get; set; }
    }

    public class NWBrowserDescriptor
    {
        NWBrowserDescriptor(string type, string domain)
        {
            BonjourType = type;
            BonjourDomain = domain;
        }

        public string BonjourType { get; }
        public string BonjourDomain { get; }

        public static NWBrowserDescriptor CreateBonjourService(string type)
        {
            return new NWBrowserDescriptor(type, null);
        }
    }

    public class NWBrowser
    {
        Action<NWBrowserState, NWError> stateChangesHandler;
        NWBrowserState state = NWBrowserState.Invalid;

        public NWBrowser(NWBrowserDescriptor descriptor, NWParameters parameters)
        {
            Descriptor = descriptor;
            Parameters = parameters;
        }

        public NWBrowserDescriptor Descriptor { get; }
        public NWParameters Parameters { get; }

        public void SetStateChangesHandler(Action<NWBrowserState, NWError> handler)
        {
            stateChangesHandler = handler;
        }

        public void SetDispatchQueue(DispatchQueue queue)
        {
        }

        public void Start()
        {
            SetState(NWBrowserState.Ready);
        }

        public void Cancel()
        {
            SetState(NWBrowserState.Cancelled);
        }

        void SetState(NWBrowserState newState)
        {
            if (state == newState || state == NWBrowserState.Cancelled)
                return;
            state = newState;
            stateChangesHandler?.Invoke(newState, null);
        }
    }
}
