namespace StudioLineUI
{
    public class SLCommandArgs
    {
        public object m_EventObject;
    }

    public class SLAction
    {
    }

    // User flags and licensed features as the UI asks for them: bah and bai map them to the native flags.
    public enum SLUserFlags
    {
    }

    public enum SLFeatureFlags
    {
    }
}
