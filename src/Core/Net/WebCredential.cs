/*
 * Holds login credentials and compares them field by field. The one- and three-argument
 * constructors store Sha1.Compute over Salt followed by the plain password and mark it Sha1. The
 * four-argument constructor stores the password exactly as given, with the supplied encryption
 * label.
 */
using System;
using static Fenrinix.Core.Utils.Checksum;

namespace Fenrinix.Core.Net
{
    public class WebCredential
    {
        public enum Encryptions { None, Sha1 };
        public static readonly string Salt = "Evleno";
        public readonly Encryptions Encryption;
        public readonly string Username;
        public readonly string Password;
        public bool Phone;

        public WebCredential()
            : this(null, null, true)
        {
        }

        public WebCredential(string password)
            : this(null, password, true)
        {
        }

        public WebCredential(string username, string password, bool phone)
        {
            Phone = phone;
            Username = username;
            // A null password stays null instead of being hashed.
            Password = password != null ? Sha1.Compute(Salt + password) : null;
            Encryption = Encryptions.Sha1;
        }

        public WebCredential(string username, string password, bool phone, Encryptions encryption)
        {
            Phone = phone;
            Username = username;
            Password = password;
            Encryption = encryption;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WebCredential);
        }

        /// <summary>
        /// Equal only when the phone flag, username, stored password text and encryption label all
        /// match, so a hashed credential never equals one holding the same password unhashed.
        /// </summary>
        public bool Equals(WebCredential credential)
        {
            if (credential == null) return false;
            if (credential == this) return true;
            if (Phone != credential.Phone) return false;
            if (!String.Equals(Username, credential.Username)) return false;
            if (!String.Equals(Password, credential.Password)) return false;
            if (Encryption != credential.Encryption) return false;
            return true;
        }
    }
}
