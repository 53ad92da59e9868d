/*
 * Event arguments that pair a database command kind (changed, activated or undefined) with an
 * untyped payload object, both held in public fields.
 */
namespace StudioLineDB
{
    public enum SLRoutedDBEventCommands
    {
        Undefined,
        DBChanged,
        DBActivated
    }

    public class SLDBCommandArgs : System.EventArgs
    {
        public SLRoutedDBEventCommands m_eEventCmd;
        public object m_EventObject;

        public SLDBCommandArgs(SLRoutedDBEventCommands eEventCmd, object eventObject)
        {
            m_eEventCmd = eEventCmd;
            m_EventObject = eventObject;
        }
    }
}
