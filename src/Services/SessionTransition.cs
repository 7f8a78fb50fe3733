namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Session transition; None is the zero value, followed by Started and Ended.
    /// </summary>
    public enum SessionTransition
    {
        None,
        Started,
        Ended,
    }
}
