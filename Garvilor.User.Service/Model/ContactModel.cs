/*
 * Contact shapes sharing one base of eight fields: the register model adds uploaded files, the
 * view model adds id, self flag, barcode and the stored file-name string, and the base can copy
 * its fields onto an existing entity.
 */
using Garvilor.User.Infrastructure.Entity;
using System;
using System.Collections.Generic;

namespace Garvilor.User.Service.Model
{
    public class ContactModelBase
    {
        public string FullName { get; set; }
        public DateTime? BirthDay { get; set; }
        public string PhoneNumber { get; set; }
        public short Gender { get; set; }
        public string PersonalNumber { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public short RelationShip { get; set; }

        /// <summary>
        /// Copies these fields onto the contact.
        /// </summary>
        public void Map(Contact contact)
        {
            // Overwrites all eight fields, nulls included, and leaves Id, Self, Barcode, Pharmacys
            // and CreateBy as they were.
            contact.FullName = FullName;
            contact.BirthDay = BirthDay;
            contact.PhoneNumber = PhoneNumber;
            contact.Gender = Gender;
            contact.PersonalNumber = PersonalNumber;
            contact.Email = Email;
            contact.Address = Address;
            contact.RelationShip = RelationShip;
        }
    }

    public class ContactRegisterModel : ContactModelBase
    {
        /// <summary>
        /// File names with raw bytes; the entity keeps only a string, so the profile's map skips
        /// this member.
        /// </summary>
        public List<ContactFileModel> Pharmacys { get; set; }
    }

    public class ContactFileModel
    {
        public string FileName { get; set; }
        public byte[] FileContent { get; set; }
    }

    public class ContactModel : ContactModelBase
    {
        public int Id { get; set; }
        public bool Self { get; set; }
        public string Barcode { get; set; }
        public string Pharmacys { get; set; }
    }
}
