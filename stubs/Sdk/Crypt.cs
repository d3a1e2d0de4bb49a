// Stands in for the SolarGames crypt library (SolarGames.Crypt.Crypt) and the namespaces SolarGamesCrypt,
// SolarGames.Logic, HttpData, Exceptions and SimpleJson that the code only imports.
namespace SolarGames.Crypt
{
    public static class Crypt
    {
        public static void Init(string key) { }

        // The hidden constants stay hidden: nothing is decoded, the answer is always empty.
        public static string Decrypt(string data)
        {
            return string.Empty;
        }
    }
}

namespace SolarGames.Logic { internal static class UsedByImport { } }
namespace SolarGamesCrypt { internal static class UsedByImport { } }
namespace HttpData { internal static class UsedByImport { } }
namespace Exceptions { internal static class UsedByImport { } }
namespace SimpleJson { internal static class UsedByImport { } }
