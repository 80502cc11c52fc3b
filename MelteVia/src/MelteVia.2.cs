/*
 * Holds fixed string settings for the program: its namespace and translation identifiers, config
 * and score file names, default language, display name, version and software identifier.
 */
using System;
using System.Windows.Forms;

namespace MelteVia
{
    public class MelteVia
    {
        public const String NameSpaceID = "MelteVia";
        public const String ConfigFile = "obvato.cfg";
        public const String TranslateID = "meltevia";
        public const String DefaultLanguage = "English";
        public const String ProgramName = "NS Pairs";
        public const String Version = "1.0";
        public const String SoftwareID = "33";
        public const String ScoreFile = "nsmemscore.dat";
    }
}
