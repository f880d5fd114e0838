/*
 * A lazily created single instance that holds the Klout switch and a dictionary of UserAccount
 * objects, and converts them to and from XML through RenterixSettingsBase. LoadFromXmlElement
 * receives one name and value pair at a time, and SaveToXmlWriter receives a writer; both hand
 * over to the base first. Each account becomes one Account element whose child elements and
 * attributes ParseAccount reads back, so SaveToXmlWriter and ParseAccount must change together
 * whenever an account field is added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Renterix.Utils;

namespace RalteVia
{
    /// <summary>
    /// RalteVia's settings: the accounts the engine runs, keyed by lower-case username, and the
    /// Klout switch. The first use of <see cref="Settings"/> loads them.
    /// </summary>
    public sealed class UserSettings : RenterixSettingsBase
    {
        /// <summary>
        /// These names are shared by load and save; renaming one changes the file format, and
        /// settings written under the old name are no longer read.
        /// </summary>
        private const string ElementEnableKlout = "EnableKlout";
        private const string ElementAccount = "Account";

        private static UserSettings _settings;

        private bool _enableKlout;
        /// <summary>
        /// Keys are the lower-cased username, so names that differ only in case share one entry,
        /// while the stored account keeps the username as written.
        /// </summary>
        private readonly Dictionary<string, UserAccount> _accountDictionary = new Dictionary<string, UserAccount>();

        private UserSettings()
            : base("RalteVia")
        {
        }

        public static UserSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new UserSettings();
                    _settings.Load();
                }
                return _settings;
            }
        }

        public bool EnableKlout
        {
            // EnableKlout goes through the base's SettingsLock, whereas AccountDictionary hands
            // out the dictionary itself for callers to change directly.
            get { lock (SettingsLock) { return _enableKlout; } }
            set { lock (SettingsLock) { _enableKlout = value; } }
        }

        public Dictionary<string, UserAccount> AccountDictionary
        {
            get { return _accountDictionary; }
        }

        public override void ResetSettings()
        {
            base.ResetSettings();
            _enableKlout = false;
            _accountDictionary.Clear();
        }

        protected override void LoadFromXmlElement(string name, string value)
        {
            base.LoadFromXmlElement(name, value);
            switch (name)
            {
                case ElementEnableKlout:
                    // On an unparsable value TryParse sets _enableKlout to false, so for example
                    // "yes" turns the switch off instead of throwing.
                    bool.TryParse(value, out _enableKlout);
                    break;
                case ElementAccount:
                    // value is taken as the inner XML of the saved Account element and wrapped
                    // again, so ParseAccount sees the same shape SaveToXmlWriter wrote.
                    UserAccount account = ParseAccount(XElement.Parse("<Account>" + value + "</Account>"));
                    // An account without a username is dropped; a later entry with the same
                    // lower-cased name replaces an earlier one.
                    if (!string.IsNullOrEmpty(account.Username))
                        _accountDictionary[account.Username.ToLowerInvariant()] = account;
                    break;
            }
        }

        protected override void SaveToXmlWriter(XmlWriter writer)
        {
            base.SaveToXmlWriter(writer);
            // ToString writes "True" or "False", which bool.TryParse reads back regardless of
            // case.
            writer.WriteElementString(ElementEnableKlout, _enableKlout.ToString(CultureInfo.InvariantCulture));
            foreach (UserAccount a in _accountDictionary.Values)
            {
                // Scalars are written as child elements through XmlConvert, so ParseAccount's
                // explicit casts read them back independently of culture.
                XElement account = new XElement(ElementAccount,
                    new XElement("Username", a.Username), new XElement("At", a.AccessToken), new XElement("Ats", a.AccessTokenSecret),
                    new XElement("AutoFollow", a.AutoFollow), new XElement("AutoRemove", a.AutoRemove),
                    new XElement("RemoveAfterDays", a.RemoveAfterDays), new XElement("FollowLimit", a.FollowLimit),
                    new XElement("RemoveLimit", a.RemoveLimit), new XElement("IdsUpgraded", a.IdsUpgraded),
                    new XElement("UseKloutForFollow", a.UseKloutForFollow), new XElement("UseKloutForRemove", a.UseKloutForRemove),
                    new XElement("KloutFollowThreshold", a.KloutFollowThreshold), new XElement("KloutRemoveThreshold", a.KloutRemoveThreshold));
                AddExceptions(account, "AutoFollowException", a.AutoFollowExceptions);
                AddExceptions(account, "AutoRemoveException", a.AutoRemoveExceptions);
                foreach (ListInfo l in a.Lists)
                {
                    // A null name or id is saved as an empty attribute, which Text turns back into
                    // null on load.
                    account.Add(new XElement("List", new XAttribute("Name", l.ListName ?? ""), new XAttribute("Id", l.ListId ?? ""), new XAttribute("RemoveException", l.ListIsRemoveException)));
                }
                foreach (RemoveCandidate c in a.RemoveCandidates)
                {
                    // Added is written in XmlConvert's date format, which the (DateTime) cast in
                    // ParseAccount reads.
                    account.Add(new XElement("RemoveCandidate", new XAttribute("Username", c.Username ?? ""), new XAttribute("Id", c.Id ?? ""),
                        new XAttribute("Added", c.Added), new XAttribute("UserAuthorized", c.UserAuthorized)));
                }
                account.WriteTo(writer);
            }
        }

        private static void AddExceptions(XElement account, string name, List<AccountInfo> exceptions)
        {
            foreach (AccountInfo e in exceptions)
            {
                account.Add(new XElement(name, new XAttribute("Username", e.Username ?? ""), new XAttribute("Id", e.Id ?? "")));
            }
        }

        private static UserAccount ParseAccount(XElement e)
        {
            // Every scalar element must be present, because an explicit conversion of a missing
            // element throws ArgumentNullException.
            UserAccount a = new UserAccount((string)e.Element("Username"), (string)e.Element("At"), (string)e.Element("Ats"),
                (bool)e.Element("AutoFollow"), (bool)e.Element("AutoRemove"), (int)e.Element("RemoveAfterDays"), (int)e.Element("FollowLimit"),
                (int)e.Element("RemoveLimit"), (bool)e.Element("IdsUpgraded"), (bool)e.Element("UseKloutForFollow"), (bool)e.Element("UseKloutForRemove"),
                (double)e.Element("KloutFollowThreshold"), (double)e.Element("KloutRemoveThreshold"));
            ParseExceptions(e, "AutoFollowException", a.AutoFollowExceptions);
            ParseExceptions(e, "AutoRemoveException", a.AutoRemoveExceptions);
            foreach (XElement x in e.Elements("List"))
            {
                a.Lists.Add(new ListInfo(Text(x, "Name"), Text(x, "Id"), (bool)x.Attribute("RemoveException")));
            }
            foreach (XElement x in e.Elements("RemoveCandidate"))
            {
                // RemoveCandidate's constructor takes Username, Added, UserAuthorized and then Id,
                // an order different from the attributes' order on save.
                a.RemoveCandidates.Add(new RemoveCandidate(Text(x, "Username"),
                    (DateTime)x.Attribute("Added"), (bool)x.Attribute("UserAuthorized"), Text(x, "Id")));
            }
            return a;
        }

        private static void ParseExceptions(XElement account, string name, List<AccountInfo> exceptions)
        {
            foreach (XElement x in account.Elements(name))
            {
                exceptions.Add(new AccountInfo(Text(x, "Username"), Text(x, "Id")));
            }
        }

        /// <summary>
        /// An attribute's value, with an empty one read back as the null it was saved from.
        /// </summary>
        private static string Text(XElement e, string attribute)
        {
            string value = (string)e.Attribute(attribute);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
