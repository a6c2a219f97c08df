// Stand-in for the I2 Localization plug-in: language sources read from CSV (header Key,<language code>...; a row a term).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms }

    public class LanguageSource
    {
        public List<string> languageCodes = new List<string>();
        public Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

        public string Import_CSV(string category, string csv, eSpreadsheetUpdateMode updateMode, char separator)
        {
            List<List<string>> rows = parse(csv, separator);
            if (rows.Count == 0 || rows[0].Count < 2) return "Bad CSV header";
            List<string> codes = rows[0].Skip(1).ToList();
            if (updateMode == eSpreadsheetUpdateMode.Replace)
            {
                languageCodes = new List<string>();
                terms = new Dictionary<string, string[]>();
            }
            foreach (string code in codes)
                if (!languageCodes.Contains(code))
                {
                    languageCodes.Add(code);
                    foreach (string key in terms.Keys.ToList()) terms[key] = terms[key].Append(null).ToArray();
                }
            foreach (List<string> row in rows.Skip(1).Where(r => r.Count > 0 && r[0].Length > 0))
            {
                if (!terms.TryGetValue(row[0], out string[] texts))
                {
                    if (updateMode == eSpreadsheetUpdateMode.None) continue;
                    terms[row[0]] = texts = new string[languageCodes.Count];
                }
                else if (updateMode == eSpreadsheetUpdateMode.AddNewTerms) continue;
                for (int i = 0; i < codes.Count && i + 1 < row.Count; i++) texts[languageCodes.IndexOf(codes[i])] = row[i + 1];
            }
            return string.Empty;
        }

        static List<List<string>> parse(string csv, char separator)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c != '"') cell.Append(c);
                    else if (i + 1 < csv.Length && csv[i + 1] == '"') cell.Append(csv[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == separator) { row.Add(cell.ToString()); cell.Clear(); }
                else if (c == '\n')
                {
                    row.Add(cell.ToString().TrimEnd('\r'));
                    cell.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else cell.Append(c);
            }
            if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString().TrimEnd('\r')); rows.Add(row); }
            return rows;
        }
    }

    public static class LocalizationManager
    {
        static List<LanguageSource> sources;
        static string currentLanguageCode;

        public static List<LanguageSource> Sources
        {
            get
            {
                if (sources == null)
                {
                    LanguageSource source = new LanguageSource();
                    // Reads I2Languages as a CSV text asset, while the real LocalizationManager
                    // loads I2Languages as a prefab holding a LanguageSource component.
                    TextAsset csv = Resources.Load("I2Languages") as TextAsset;
                    if (csv != null) source.Import_CSV(string.Empty, csv.text, eSpreadsheetUpdateMode.Replace, ',');
                    sources = new List<LanguageSource> { source };
                }
                return sources;
            }
        }

        public static string CurrentLanguageCode
        {
            get { return currentLanguageCode ?? Sources[0].languageCodes.FirstOrDefault(); }
            set { currentLanguageCode = value; }
        }

        /// <summary>
        /// Only writes a log line, while the real LocalizeAll updates the Localize components in
        /// loaded scenes to the current language.
        /// </summary>
        public static void LocalizeAll(bool force) { Host.log("[I2] localized all in " + CurrentLanguageCode); }

        public static string GetTermTranslation(string term)
        {
            foreach (LanguageSource source in Sources)
                if (source.terms.TryGetValue(term, out string[] texts))
                {
                    int index = source.languageCodes.IndexOf(CurrentLanguageCode);
                    return index >= 0 && !string.IsNullOrEmpty(texts[index]) ? texts[index] : texts.FirstOrDefault(t => !string.IsNullOrEmpty(t));
                }
            return null;
        }
    }

    public static class ScriptLocalization
    {
        public static string congratulations { get { return LocalizationManager.GetTermTranslation("congratulations"); } }
        public static string coinsaddedforquest { get { return LocalizationManager.GetTermTranslation("coinsaddedforquest"); } }
        public static string ok { get { return LocalizationManager.GetTermTranslation("ok"); } }
        public static string carwonwithquest { get { return LocalizationManager.GetTermTranslation("carwonwithquest"); } }
        public static string ticketwonwithquest { get { return LocalizationManager.GetTermTranslation("ticketwonwithquest"); } }
        public static string pushmessage1 { get { return LocalizationManager.GetTermTranslation("pushmessage1"); } }
        public static string pushmessage { get { return LocalizationManager.GetTermTranslation("pushmessage"); } }
        public static string pushfreeticket { get { return LocalizationManager.GetTermTranslation("pushfreeticket"); } }
        public static string no { get { return LocalizationManager.GetTermTranslation("no"); } }
        public static string yes { get { return LocalizationManager.GetTermTranslation("yes"); } }
        public static string coinsadded { get { return LocalizationManager.GetTermTranslation("coinsadded"); } }
        public static string freecoins { get { return LocalizationManager.GetTermTranslation("freecoins"); } }
        public static string wouldyoulikefreecoins { get { return LocalizationManager.GetTermTranslation("wouldyoulikefreecoins"); } }
        public static string thankyou { get { return LocalizationManager.GetTermTranslation("thankyou"); } }
        public static string error { get { return LocalizationManager.GetTermTranslation("error"); } }
        public static string payment_notready { get { return LocalizationManager.GetTermTranslation("payment_notready"); } }
        public static string payment_failed { get { return LocalizationManager.GetTermTranslation("payment_failed"); } }
        public static string advantage { get { return LocalizationManager.GetTermTranslation("advantage"); } }
        public static string popular { get { return LocalizationManager.GetTermTranslation("popular"); } }
        public static string discount { get { return LocalizationManager.GetTermTranslation("discount"); } }
        public static string invitesubject { get { return LocalizationManager.GetTermTranslation("invitesubject"); } }
        public static string invitetext { get { return LocalizationManager.GetTermTranslation("invitetext"); } }
        public static string pleasemakesuredownload { get { return LocalizationManager.GetTermTranslation("pleasemakesuredownload"); } }
        public static string cancel { get { return LocalizationManager.GetTermTranslation("cancel"); } }
        public static string download { get { return LocalizationManager.GetTermTranslation("download"); } }
        public static string bonus_coin { get { return LocalizationManager.GetTermTranslation("bonus_coin"); } }
        public static string bonus_ticket { get { return LocalizationManager.GetTermTranslation("bonus_ticket"); } }
        public static string freecarforhours { get { return LocalizationManager.GetTermTranslation("freecarforhours"); } }
        public static string offersignin { get { return LocalizationManager.GetTermTranslation("offersignin"); } }
        public static string offerfblike { get { return LocalizationManager.GetTermTranslation("offerfblike"); } }
        public static string offermail { get { return LocalizationManager.GetTermTranslation("offermail"); } }
        public static string offerrate { get { return LocalizationManager.GetTermTranslation("offerrate"); } }
        public static string offerplusone { get { return LocalizationManager.GetTermTranslation("offerplusone"); } }
        public static string offervideo { get { return LocalizationManager.GetTermTranslation("offervideo"); } }
    }
}
