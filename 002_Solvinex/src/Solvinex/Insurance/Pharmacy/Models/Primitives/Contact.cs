using System;
using System.Collections.Generic;

namespace Solvinex.Insurance.Pharmacy.Models.Primitives
{
    /// <summary>
    /// Represents a contact number.
    /// </summary>
    public class Contact
    {
        private readonly string _origin;
        private readonly string _contact;

        /// <summary>
        /// Initializes and validates a new instance of the <see cref="Contact"/> class.
        /// </summary>
        /// <param name="contact">The contact number.</param>
        /// <exception cref="ArgumentException">Thrown when the contact number is not in the correct format.</exception>
        public Contact(string contact)
        {
            // Null or empty input is rejected; input with no digits at all is accepted and becomes
            // an empty string.
            if (string.IsNullOrEmpty(contact))
            {
                throw new ArgumentException("올바른 전화번호 형식이 아닙니다.", nameof(contact));
            }

            _origin = contact;
            _contact = contact;

            // Remove non-numeric characters from contact.
            var removes = new List<string>();
            for (int i = 0; i < _contact.Length; i++)
            {
                var str = _contact.Substring(i, 1);
                // Each character is tested alone, so only 0–9 survive; "010-1234-5678" becomes
                // "01012345678".
                if (!int.TryParse(str, out var val))
                {
                    removes.Add(str);
                }
            }
            foreach (var remove in removes)
            {
                _contact = _contact.Replace(remove, "");
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><see langword="true"/> if the specified object is equal to the current object; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            // Equality compares the digit-only strings.
            var other = obj as Contact;
            if (other == null)
            {
                return false;
            }

            return _contact == other._contact;
        }

        /// <summary>
        /// Serves as the default hash function for the object.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // The hash depends only on the digits, so "02-123-4567" and "021234567" are equal.
            return _contact.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return _contact;
        }

        /// <summary>
        /// Returns the original contact number.
        /// </summary>
        /// <returns>The original contact number.</returns>
        public string GetOrigin()
        {
            return _origin;
        }
    }
}
