// Stand-in for the regional health-card platform client. The platform is a server that can't be had
// here: this keeps the platform's cards in one text file, named by the setting HEALTHCARD_STORE
// (default healthcard-platform.txt in the working folder), one card a line, fields split by tabs:
//   CardNumber  Id  Name  Sex(1 male, 2 female)  Birthday  Phone  Mphone  Address  IdAddress  Photo(base64)
// A person may seed cards by hand; lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.IO;

namespace Neusoft.HISFC.BizLogic.HealthCard
{
    /// <summary>A card as the platform knows it.</summary>
    public class HealthCard
    {
        public string DepartmentCode { get; set; } = "";
        public string CardNumber { get; set; } = "";
        public string CardType { get; set; } = "";
        public string Id { get; set; } = "";
        public string IdType { get; set; } = "";
        public string Name { get; set; } = "";
        public string Sex { get; set; } = "";
        public string Birthday { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Mphone { get; set; } = "";
        public string Address { get; set; } = "";
        public string IdAddress { get; set; } = "";
        public string Profession { get; set; } = "";
        public byte[] Photo { get; set; }

        /// <summary>The hospital's prefix on its own health-card numbers: setting HEALTHCARD_UNIT_CODE.</summary>
        public string UnitCode { get; set; } = Environment.GetEnvironmentVariable("HEALTHCARD_UNIT_CODE") ?? "52010";
    }

    /// <summary>Asks the platform (here: its card file) about cards.</summary>
    public class HealthCardManager
    {
        private static readonly object FileLock = new object();

        public static string StorePath
        {
            get { return Environment.GetEnvironmentVariable("HEALTHCARD_STORE") ?? "healthcard-platform.txt"; }
        }

        /// <summary>4 when the platform holds a card for the card's ID number, else 0.</summary>
        public int HadCard(HealthCard card)
        {
            return Find(card.Id, null) != null ? 4 : 0;
        }

        /// <summary>Finds the card by ID number or card number and fills the card's fields: 3, else 0.</summary>
        public int GetPatientInfo(HealthCard card)
        {
            string[] f = Find(card.Id, card.CardNumber);
            if (f == null)
            {
                return 0;
            }
            card.CardNumber = f[0];
            card.Id = f[1];
            card.Name = f[2];
            card.Sex = f[3];
            card.Birthday = f[4];
            card.Phone = f[5];
            card.Mphone = f[6];
            card.Address = f[7];
            card.IdAddress = f[8];
            card.Photo = f[9].Length > 0 ? Convert.FromBase64String(f[9]) : null;
            return 3;
        }

        /// <summary>Stores a new card: 3, or 0 when the platform already holds that card number.</summary>
        public int CreateCard(HealthCard card)
        {
            lock (FileLock)
            {
                if (string.IsNullOrEmpty(card.CardNumber) || Find(null, card.CardNumber) != null)
                {
                    return 0;
                }
                string[] f = { card.CardNumber, card.Id, card.Name, card.Sex, card.Birthday, card.Phone, card.Mphone,
                               card.Address, card.IdAddress, card.Photo == null ? "" : Convert.ToBase64String(card.Photo) };
                for (int i = 0; i < f.Length; i++)
                {
                    f[i] = (f[i] ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
                }
                File.AppendAllText(StorePath, string.Join("\t", f) + "\n");
                return 3;
            }
        }

        private static string[] Find(string id, string cardNumber)
        {
            lock (FileLock)
            {
                if (!File.Exists(StorePath))
                {
                    return null;
                }
                foreach (string line in File.ReadAllLines(StorePath))
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    List<string> f = new List<string>(line.Split('\t'));
                    while (f.Count < 10)
                    {
                        f.Add("");
                    }
                    if ((!string.IsNullOrEmpty(id) && f[1] == id) || (!string.IsNullOrEmpty(cardNumber) && f[0] == cardNumber))
                    {
                        return f.ToArray();
                    }
                }
                return null;
            }
        }
    }
}
