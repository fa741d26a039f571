using System;
using System.Collections;
using System.Text;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.Utils    
{
    
    public class RandomString
    {
        static int minSurrogate = 0x0000D7FF; //CodePage 55296 starts surrogate pairs   
        static int maxSurrogate = 0x0000E001; //CodePage 57344 ends surrogate pairs
        
        static SupportedLocales supportedLocales = new SupportedLocales();

        const string c_visibleChars =  "`1234567890-=~!@#$%^&*()_+QWERTYUIOPqwerty uiop[]\\{}|asdfghjkl';:LKJHGFDSAZXCVBNMzxcvbnm,./?><\"";
        private PlatformLanguage sysLanguage;
        int minCodePage;
        int maxCodePage;       
        private static RandomGen rand = RandomGen.Rand;


        /// 
        /// Default Ctor 
        /// 
        /// The default Ctor generates a random string on the PlatformLanguage instance
        /// 
        public RandomString()
        {
            Language = GetCurrentLanguage();           
        }


        private string NextString(int minPage, int maxPage, int min, int max)
        {
            //Get the number of characters to generate            
            int count = rand.Next(min, max);

            //Create a buffer for the unicode characters
            char[] buffer = new char[count];

            //for each character to generate, pick a valid random code page within the valid range            
            for (int i = 0; i < count; i++)
            {                           
                long codePage = rand.Next(minPage, maxPage);                                                               

                //If we are generating All unicode chars, we need to skip
                //over the surrogate code pages
                if (codePage > minSurrogate & codePage < maxSurrogate)
                {
                    codePage = rand.Next(minPage, minSurrogate);
                }
                buffer[i] = Convert.ToChar(codePage);                              
            }
            return new string(buffer);
        }

        /// 
        /// NextString 
        /// 
        /// Provides a parameterized method to generate a character 
        /// array of a random length, based upon a the PlatformLanguage range given
        /// and with a random min-max length of unicode characters
        /// 
        /// 
        /// Visible vs.Invisisble Characters
        /// This method is not guaranteed to generate pronouncable/visible
        /// character arrays given alot of the code pages fall into "invisible"
        /// character ranges such as boxes/separators/etc....
        /// 
        /// 
        /// Character argument based upon PlatformLanguage enumeration        
        public string NextString(UnicodeRange range, int min, int max) 
        {
            int minPage = 0x00000020;
            int maxPage = ((int)ushort.MaxValue);
            
            CharacterRange.GetRangeValues(range, ref minPage, ref maxPage);

            return NextString(minPage, maxPage, min, max);
        }

        /// 
        /// Generates a string of a random length, with a random min-max length
        /// of unicode characters for the given supported locales of SD
        /// 
        /// 
        public string NextString(int min, int max)
        {
            return NextString(minCodePage, maxCodePage, min, max);          
        }
        
        /// 
        /// NextStringDelimited
        /// Provides a string generating mechanism that inserts a 
        /// delimiter character (making the assumption here that the delimiter 
        /// is ASCII - will not validate delimiter).
        /// 
        /// 
        /// 
        /// Picks a unicode character between the page ranges specified
        /// for the given language.
        /// Optional string containing characters that start work
        /// 
        /// 
        /// Calculates the available positions within 
        /// 
        /// 
        /// 
        public string NextStringDelimited(int min, int max, char delimiter, int position)
        {            
            //get length for overall string               
            int len = rand.Next(min, max);

            //initialize buffer of random characters
            char[] buf = new char[len];

            //fill buffer with random chars
            for (int i = 0; i < len; i++)        
                buf[i] = NextString(minCodePage, maxCodePage, 1, 2)[0]; //a character of the language

            //calculate the locations for the delim chars
            int upperDelim = len / position; //Morph to Int internal

            //set the delim character positions in the buffer
            for (int x = 1; x <= upperDelim; x++)
                buf[x * position - 1] = delimiter;

            //return the string
            return new string(buf);
        }

        /// 
        /// NextVisibleString
        /// Provides a means of generating a Visible Character array of random
        /// length within the given min/max position. 
        /// 
        /// 
        /// This method, will randomly select a pull string (c_visibleChars) 
        /// string of characters, and  extract a random character within that 
        /// string. 
        /// 
        /// This method is useful for creating PINs or what ever other non
        /// static characters you want as long as they are valid from 
        /// a unicode standpoint.
        /// 
        /// For example, this method could generate a user name
        /// for a random URL.  Hence, the sky is the limit as long as
        /// the visible characters that are extracted from string conform
        /// to the proper unicode character rules.
        /// 
        /// 
        /// Minimum length of PIN
        /// Maximum length of PIN
        /// 
        public string NextVisibleString(int minLength, int maxLength)
        {            
            string strRtn;
            int len = rand.Next(minLength, maxLength);
            StringBuilder buffer = new StringBuilder(len);
            int charLen = c_visibleChars.Length;
            for (int i = 0; i < len; i++)                
                buffer.Append(c_visibleChars[rand.Next(0, charLen)]);
            
            strRtn = buffer.ToString();
            return strRtn;
        }


        /// 
        /// NextVisibleStringDelimited Creates a random string of visible 
        /// characters that is delimited by a given character and given position
        /// (used for Epoc testing)
        /// 
        /// Provides a means of generating a Visible Character array of random
        /// length within the given min/max position and with a given delimiter.
        /// 
        /// 
        /// Example for EPOC
        /// Epoc Phone Numbers are represented as 1 digit per byte,  so we need 
        /// to insert spaces (0x32) between each upto 20 positions within 
        /// the string (i.e., at max length pos + length-1/2(cur. pos) spaces)
        /// 
        /// delimiter
        /// position
        public string NextVisibleStringDelimited(int min, int max, char delimiter, int position)
        {
            int len = c_visibleChars.Length;      
      
            int iterations = rand.Next(min, max);
            char[] buffer = new char[iterations];
            
            //Generate the random length of the number            
            for (int x = 0; x < iterations; x++)
            {
                //Insert a number into the buffer               
                buffer[x] = c_visibleChars[rand.Next(len)];
            }

            //calculate the positions of the delimiters
            int upperDelim = iterations / position;

            //set the delim character positions in the buffer
            for (int x = 1; x <= upperDelim; x++)                
                buffer[x * position - 1] = delimiter;

            return new string(buffer);
        }
     
        public PlatformLanguage Language
        {
            
            get { return sysLanguage; }

            set
            {
                sysLanguage = value;
                supportedLocales.FillCodePages(sysLanguage, ref minCodePage, ref maxCodePage);
            }
        }

        static PlatformLanguage GetCurrentLanguage()
        {
            DeviceInfo info = new DeviceInfo();
            
            PlatformLanguage lang = PlatformLanguage.All;
            int l = Convert.ToInt32(info.Language);
            switch (l)
            {
                //English
                case 1033:
                    lang = PlatformLanguage.WorldWideEnglish;
                    break;
                //Latin
                case 1029: //Czech 
                case 1030: //Danish
                case 1031: //German
                case 1034: //Spanish
                case 1035: //Finnish
                case 1036: //French
                case 1038: //Hungarian
                case 1040: //Italian
                case 1043: //Dutch
                case 1046: //Brazilian
                case 1053: //Swedish
                case 2070: //Portugual - iberian
                    lang = PlatformLanguage.Latin;
                    break;
                //PRC, Taiwan, Hong Kong, Singapore, Macao - Chinese
                case 1028: //Taiwan
                case 2052: //PRC
                case 3076: //Hong Kong
                case 4100: //Singapore
                case 5124: //Macao
                    lang = PlatformLanguage.Chinese;
                    break;
                //Japanese
                case 1041:
                    lang = PlatformLanguage.Japanese;
                    break;
                //Korean
                case 1042:
                    lang = PlatformLanguage.Korean;
                    break;
                //Greek
                case 1032:
                    lang = PlatformLanguage.Greek;
                    break;
                //Hebrew
                case 1037:
                    lang = PlatformLanguage.Hebrew;
                    break;
                //Thai
                case 1054:
                    lang = PlatformLanguage.Thai;
                    break;
                //Arabic
                case 1025:
                    lang = PlatformLanguage.Arabic;
                    break;
                //Russian
                case 1049:
                    lang = PlatformLanguage.Russian;
                    break;
                default: //any other language: all unicode characters
                    break;
            }

            return lang;
        }

    }


    /// 
    /// Helper class for creating random localized and non
    /// localized strings
    /// 
    /// 
    public enum PlatformLanguage
    {
        WorldWideEnglish,
        Latin,
        Japanese,
        Chinese,
        Korean,
        Greek,
        Hebrew,
        Thai,
        Arabic,
        Russian,
        All
    }


    public enum UnicodeRange
    {
        All,                    //0x00000020 -> 0x0000FFFF
        Latin,                  //0x00000020 -> 0x0000007F //Standard ANSII CodePage
        ExtendedLatin,          //0x00000080 -> 0x000002AF
        Cyrillic,               //0x00000400 -> 0x000004FF
        Greek,                  //0x00000370 -> 0x000003FF
        Currency,               //0x000020A0 -> 0x000020CF
        Japanese,               //0x00003040 -> 0x000030FF //Hiragana (3040-309f); Katagana (30a0-30ff)
        CJK,                    //0x00004E00 -> 0x00009FFF
        Thai,                   //0x00000E00 -> 0x00000E7F
        Arabic,                 //0x00000600 -> 0x000006FF
        Hebrew,                 //0x00000590 -> 0x000005FF
        SpacingModifiers        //0x000002B0 -> 0x000002FF
    }


    ///          
    /// Encapsulation of a character range
    ///          
    internal class CharacterRange
    {
        ///          
        /// Static helper function for retrieving a code page range from the          
        /// enumeration.
        ///           
        /// 
        /// Provides a way to abstract out the visibility of Unicode Ranges          
        /// utilized within the helper class.        
        /// 
        /// 
        /// Range to return.
        /// Output variable for lower range          
        /// Output variable for higher range
        internal static void GetRangeValues(UnicodeRange range, ref int minCodePage, ref int maxCodePage)
        {
            //set default range for language/code page to all
            minCodePage = 0x00000020; //32
            maxCodePage = ushort.MaxValue;

            //Matches the range with the correct code pages
            switch (range)
            {
                case UnicodeRange.Latin:
                    minCodePage = 0x00000020; //32
                    maxCodePage = 0x0000007F; //127
                    break;
                case UnicodeRange.ExtendedLatin:
                    minCodePage = 0x00000080; //128
                    maxCodePage = 0x000002AF; //687
                    break;
                case UnicodeRange.Cyrillic:
                    minCodePage = 0x00000400; //1024
                    maxCodePage = 0x000004FF; //1279
                    break;
                case UnicodeRange.Greek:
                    minCodePage = 0x00000370; //880
                    maxCodePage = 0x000003FF; //1023
                    break;
                case UnicodeRange.Currency:
                    minCodePage = 0x000020A0; //8352
                    maxCodePage = 0x000020CF; //8399
                    break;
                case UnicodeRange.Japanese:
                    minCodePage = 0x00003040; //12352
                    maxCodePage = 0x000030FF; //12543
                    break;
                case UnicodeRange.CJK:
                    minCodePage = 0x00004E00; //19968
                    maxCodePage = 0x00009FFF; //40895
                    break;
                case UnicodeRange.Thai:
                    minCodePage = 0x00000E00; //3584
                    maxCodePage = 0x00000E7F; //3711
                    break;
                case UnicodeRange.Arabic:
                    minCodePage = 0x00000600; //1536
                    maxCodePage = 0x000006FF; //1791
                    break;
                case UnicodeRange.Hebrew:
                    minCodePage = 0x00000590; //1424
                    maxCodePage = 0x000005FF; //1535
                    break;
                case UnicodeRange.SpacingModifiers:
                    minCodePage = 0x000002B0; //688
                    maxCodePage = 0x000002FF; //767
                    break;
            }            
        }
    }


    internal class SupportedLocales
    {
        static ArrayList locales = new ArrayList();
        
        internal SupportedLocales()
        {
            Initialize();
        }

        void Initialize()
        {
            locales.Add(new Locale(PlatformLanguage.WorldWideEnglish, UnicodeRange.Latin));
            locales.Add(new Locale(PlatformLanguage.Latin, UnicodeRange.Latin));
            locales.Add(new Locale(PlatformLanguage.Japanese, UnicodeRange.Japanese));
            locales.Add(new Locale(PlatformLanguage.Chinese, UnicodeRange.CJK));
            locales.Add(new Locale(PlatformLanguage.Korean, UnicodeRange.CJK));
            locales.Add(new Locale(PlatformLanguage.Greek, UnicodeRange.Greek));
            locales.Add(new Locale(PlatformLanguage.Hebrew, UnicodeRange.Hebrew));
            locales.Add(new Locale(PlatformLanguage.Thai, UnicodeRange.Thai));
            locales.Add(new Locale(PlatformLanguage.Arabic, UnicodeRange.Arabic));
            locales.Add(new Locale(PlatformLanguage.Russian, UnicodeRange.Cyrillic));
            locales.Add(new Locale(PlatformLanguage.All, UnicodeRange.All));
        }

        internal void FillCodePages(PlatformLanguage language, ref int minCodePage, ref int maxCodePage)
        {
            foreach (Locale l in locales)
            {
                if (l.Language == language)
                {
                    minCodePage = l.MinCodePage;
                    maxCodePage = l.MaxCodePage;
                    break;
                }
            }
        }

    }


    internal class Locale
    {
        readonly string name;
        readonly int minCodePage;
        readonly int maxCodePage;
        readonly PlatformLanguage language;
        readonly UnicodeRange range;

        internal Locale(PlatformLanguage language, UnicodeRange range)
        {
            this.language = language;
            this.name = language.ToString();
            this.range = range;

            //Find the min anx max code pages          
            CharacterRange.GetRangeValues(range, ref minCodePage, ref maxCodePage);
        }

        internal PlatformLanguage Language
        {
            get { return language; }
        }

        internal int MinCodePage
        {
            get { return minCodePage; }
        }

        internal int MaxCodePage
        {
            get { return maxCodePage; }
        }

        internal string FriendlyName
        {
            get { return name; }
        }
    }
}
