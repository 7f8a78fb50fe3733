/*
 * Builds a list of localized post-game insights from one player's stats. Only the death count is
 * judged: zero deaths gives a positive survival insight, and seven or more gives a negative one.
 */
using System.Collections.Generic;

namespace Logiciel_Assistant_LOL.Services
{
    public static class PostGameAnalysisService
    {
        public static List<PostGameInsight> Analyze(RiotService.PostGameParticipant player, int gameDurationSeconds)
        {
            var insights = new List<PostGameInsight>();
            var d = Logiciel_Assistant_LOL.I18n.Loc.I.T.Analysis.Insights;

            // With 1 to 6 deaths no branch matches, so the returned list is empty.
            if (player.Deaths == 0)
                insights.Add(new PostGameInsight { Category = "Survie", Title = d.NoDeaths, Description = d.NoDeathsDetail, IsPositive = true });
            else if (player.Deaths >= 7)
            {
                // Plural picks a message template by the death count, then string.Format puts that
                // count into it.
                insights.Add(new PostGameInsight { Category = "Survie", Title = d.DeathsMany, Description = string.Format(Logiciel_Assistant_LOL.I18n.Loc.I.Plural(player.Deaths, d.DeathsManyOne, d.DeathsManyOther), player.Deaths), IsPositive = false });
            }

            return insights;
        }
    }
}
