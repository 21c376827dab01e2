// Stand-in for RoundsWithBots, the mod that adds bots: the extra data it keeps for each player's
// CharacterData, with the flag that marks a bot.
using System.Runtime.CompilerServices;

namespace RoundsWithBots.Extensions
{
    public class CharacterDataAdditionalData
    {
        public bool IsBot { get; set; }
    }

    public static class CharacterDataExtension
    {
        private static readonly ConditionalWeakTable<CharacterData, CharacterDataAdditionalData> s_data =
            new ConditionalWeakTable<CharacterData, CharacterDataAdditionalData>();

        public static CharacterDataAdditionalData GetAdditionalData(this CharacterData data) => s_data.GetOrCreateValue(data);
    }
}
