// Stand-in for Prime31's Etcetera plug-in: the native alert button event. No native alert is
// shown on this machine, so the event is never raised.
using System;

namespace Prime31
{
    public static class EtceteraManager
    {
        public static event Action<string> alertButtonClickedEvent;
    }
}
