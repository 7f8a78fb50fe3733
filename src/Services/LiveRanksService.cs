/*
 * Ten outcomes of a live lookup; InGame is the zero value, so default(LiveLookupOutcome) is
 * InGame.
 */
namespace Logiciel_Assistant_LOL.Services
{
    public enum LiveLookupOutcome
    {
        InGame,
        NotInGame,
        Disabled,
        NotFound,
        BadRequest,
        RateLimited,
        QuotaExceeded,
        RiotBusy,
        ServerError,
        Network,
    }
}
