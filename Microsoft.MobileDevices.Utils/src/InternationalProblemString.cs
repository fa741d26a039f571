/*
 * Loads per-language sets of test characters from an embedded XML resource once, in the static
 * constructor, and serves them as strings chosen by character type or by test scenario. Each XML
 * language element becomes a SupportedLanguage keyed by its id attribute, and a built-in
 * EnglishLanguage is added last. English also serves as the fallback for unknown keys. Each public
 * method first resolves a language key, defaulting to the device language, then asks that object
 * for a char array and wraps it in a new string. The dictionary is filled before any public call
 * and is only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Reads the embedded language resource, and returns internationalized problem strings.
    /// </summary>
    public class InternationalProblemString
    {
        /// <summary>
        /// Keyed by the exact locale string from each language's id attribute, so lookups are case-
        /// and format-sensitive.
        /// </summary>
        private static readonly Dictionary<string, SupportedLanguage> supportedLang = new Dictionary<string, SupportedLanguage>();
        /// <summary>
        /// Created by the field initializer before the static constructor body runs, so it is ready
        /// to be added to the table and to serve as the fallback.
        /// </summary>
        private static readonly EnglishLanguage english = new EnglishLanguage();

        /// <summary>
        /// Uses the device language and the General scenario, which combines all four typed sets.
        /// </summary>
        public static string GetProblemString()
        {
            return ProblemStringForScenario(TestScenario.General);
        }

        public static string ProblemStringForScenario(String lang, TestScenario scenario)
        {
            return new String(GetLanguageObject(lang).GetCharacterByScenario(scenario));
        }

        public static string ProblemStringForScenario(TestScenario scenario)
        {
            return ProblemStringForScenario(DeviceInfo.Device.Language, scenario);
        }

        public static string ProblemStringForType(string lang, ProblemCharacterType type)
        {
            return new String(GetLanguageObject(lang).GetCharacterByType(type));
        }

        public static string ProblemStringForType(ProblemCharacterType type)
        {
            return ProblemStringForType(DeviceInfo.Device.Language, type);
        }

        /// <summary>
        /// An exception here, for example from malformed XML or a resource name that does not match
        /// exactly, surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        static InternationalProblemString()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            String[] resources = assembly.GetManifestResourceNames();
            XmlDocument doc = new XmlDocument();
            doc.Load(assembly.GetManifestResourceStream("internationalstring.xml"));

            XmlNodeList langList = doc.SelectNodes("/languages/language");
            foreach (XmlNode langNode in langList)
            {
                SupportedLanguage sl = new SupportedLanguage(langNode);
                // Dictionary.Add throws on a repeated key, so each language element needs a
                // distinct id.
                supportedLang.Add(sl.Locale, sl);
            }

            // English is added after the XML languages, so an XML language whose id equals
            // English's locale makes this Add throw rather than replace it.
            supportedLang.Add(english.Locale, english);
        }

        /// <summary>
        /// An unsupported key is logged as a warning and answered with the English object, so
        /// callers never receive null here.
        /// </summary>
        private static SupportedLanguage GetLanguageObject(string lang)
        {
            SupportedLanguage retObj = null;

            if (supportedLang.ContainsKey(lang))
            {
                retObj = supportedLang[lang];
            }
            else
            {
                GlobalLogger.AddComment("[Warning] Language {0} is not supported. Using default English string.", lang);
                retObj = InternationalProblemString.english;
            }

            return retObj;
        }
    }

    /// <summary>
    /// Holds one language's character sets parsed from its XML element. The four typed sets go into
    /// a lookup table, while the textDisplay set is kept apart and is reachable only through the
    /// TextDisplay scenario.
    /// </summary>
    class SupportedLanguage
    {
        protected String locale;
        protected Char[] boundary;
        protected Char[] doubleByteSpace;
        protected Char[] specialSymbol;
        protected Char[] trailByte;
        protected Char[] textDisplay;
        protected Dictionary<ProblemCharacterType, Char[]> table = new Dictionary<ProblemCharacterType, char[]>();

        /// <summary>
        /// Used by EnglishLanguage, which sets only the locale and leaves the table empty, relying
        /// on its overrides instead.
        /// </summary>
        protected SupportedLanguage() { }
        /// <summary>
        /// Parsing must run before the table is built, because the table stores the array
        /// references that the parse just assigned.
        /// </summary>
        public SupportedLanguage(XmlNode node)
        {
            ProcessXmlNode(node);

            // Build a dictionary
            table.Add(ProblemCharacterType.BoundaryCharacter, boundary);
            table.Add(ProblemCharacterType.DoubleByteSpace, doubleByteSpace);
            table.Add(ProblemCharacterType.SpecialSymbol, specialSymbol);
            table.Add(ProblemCharacterType.TrailByte, trailByte);
        }

        /// <summary>
        /// Throws for any type that has no table entry, that is, any type outside the four added in
        /// the constructor.
        /// </summary>
        public virtual Char[] GetCharacterByType(ProblemCharacterType type)
        {
            if (!table.ContainsKey(type))
            {
                throw new ArgumentException("Invalid Character Type {0}", type.ToString());
            }

            return table[type];
        }

        /// <summary>
        /// Concatenates the typed sets in a fixed order per scenario. For example, with special
        /// symbols {a,b}, trail bytes {c} and the other sets empty, General yields a, b, c.
        /// </summary>
        public virtual Char[] GetCharacterByScenario(TestScenario scenario)
        {
            List<char> retStr = new List<char>();

            switch (scenario)
            {
                case TestScenario.General:
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.TrailByte));
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.BoundaryCharacter));
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.DoubleByteSpace));
                    break;
                case TestScenario.Filename:
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.TrailByte));
                    break;
                case TestScenario.Network:
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    break;
                case TestScenario.ConvertRoundTrip:
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.BoundaryCharacter));
                    break;
                case TestScenario.WhitespaceProcessing:
                    retStr.AddRange(GetCharacterByType(ProblemCharacterType.DoubleByteSpace));
                    break;
                case TestScenario.TextDisplay:
                    // TextDisplay has no table entry, so the field is read directly.
                    retStr.AddRange(this.textDisplay);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unkown test scenario: {0}", scenario.ToString()));
            }

            return retStr.ToArray();
        }

        public String Locale
        {
            get
            {
                return locale;
            }
        }

        protected void ProcessXmlNode(XmlNode node)
        {
            // Every language element must carry an id attribute; without one the indexer yields
            // null and reading Value throws.
            locale = node.Attributes["id"].Value;

            boundary = BuildCharArray(node, "boundary");
            doubleByteSpace = BuildCharArray(node, "doubleByteSpace");
            specialSymbol = BuildCharArray(node, "specialSymbol");
            trailByte = BuildCharArray(node, "trailByte");
            textDisplay = BuildCharArray(node, "textDisplay");
        }

        /// <summary>
        /// A missing tag yields an empty array rather than null, so every set is non-null and
        /// scenarios over absent tags contribute nothing.
        /// </summary>
        protected Char[] BuildCharArray(XmlNode langRoot, string tag)
        {
            XmlNode tagNode = langRoot.SelectSingleNode("./" + tag);
            if (tagNode == null)
            {
                return new char[0];
            }

            string chars = tagNode.InnerText;

            List<char> array = new List<char>();
            // Entries are comma-separated; each one is trimmed, then stripped of surrounding
            // spaces and single quotes, so 'X' and X parse alike.
            string[] charList = chars.Split(',');
            foreach (string r in charList)
            {
                string trim = r.Trim();
                string trimmed = trim.Trim(new char[] { ' ', '\'' });

                if (trimmed.StartsWith(@"\u"))
                {
                    int uniChar = int.Parse(trimmed.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    array.Add((Char)uniChar);
                }
            }

            return array.ToArray();
        }
    }

    /// <summary>
    /// Fallback language with no XML data: typed lookups return empty arrays and scenarios return
    /// fixed ASCII text.
    /// </summary>
    class EnglishLanguage : SupportedLanguage 
    {  
        public EnglishLanguage()
        {
            locale = "1033";
        }

        public override Char[] GetCharacterByType(ProblemCharacterType type)
        {
            return new Char[] { };
        }

        /// <summary>
        /// Every known scenario except TextDisplay returns the same short string; an undefined enum
        /// value throws NotSupportedException.
        /// </summary>
        public override Char[] GetCharacterByScenario(TestScenario scenario)
        {
            string result;
            switch (scenario)
            {
                case TestScenario.General:
                case TestScenario.Filename:
                case TestScenario.Network:
                case TestScenario.ConvertRoundTrip:
                case TestScenario.WhitespaceProcessing:
                    result = "TestString";
                    break;
                case TestScenario.TextDisplay:
                    result = "The quick brown fox jumps under the lazy dog. ";
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unkown test scenario: {0}", scenario.ToString()));
            }

            return result.ToCharArray();
        }
    }
}
