/*
 * Defines serializable property bags for a session token, tools, urgency codes and users, with no
 * behaviour. SessionToken wraps a User together with a string token and an Expiration time. User
 * links to its groups and to a photo Attachment, and because Group.User links back, a filled graph
 * can cycle between users and groups.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol
{
    [Serializable]
	public class SessionToken
	{
        /// <summary>
        /// Guid is a string property, not a System.Guid, so its text is neither parsed nor checked
        /// here. Expiration is non-nullable and reads DateTime.MinValue when unset.
        /// </summary>
        public String Guid {get;set;}

        public DateTime Expiration {get;set;}

        public User User { get; set; }

        /// <summary>
        /// IsLocalConnected defaults to false when not set.
        /// </summary>
        public bool IsLocalConnected { get; set; }
	}

    [Serializable]
	public class Tool
    {
        public int ToolId {get;set;}                                // Attribute
        public string Code {get;set;}                               // Attribute
        public string Description {get;set;}                        // Attribute
        public string Note {get;set;}                               // Attribute
        /// <summary>
        /// IsSparePart is independent of the SP_ fields. SP_TimeSupply is nullable, so it can be
        /// absent even when IsSparePart is true.
        /// </summary>
        public bool IsSparePart {get;set;}                          // Attribute
        public DateTime InsertDate {get;set;}                       // Attribute
        public string SP_ProductCode {get;set;}                     // Attribute
        public int? SP_TimeSupply { get; set; }                     // Attribute
        public DateTime LastModify {get;set;}                       // Attribute
        public int Version {get;set;}                               // Attribute
        /// <summary>
        /// Um is a free string with no check against a list of values.
        /// </summary>
        public string Um {get;set;}                                 // Attribute
	}

    [Serializable]
    public class UrgencyCode
    {
        public int UrgencyCodeId {get;set;}                             // Attribute
        public string Description {get;set;}                            // Attribute
        /// <summary>
        /// Color is kept as a string and is not validated in this type.
        /// </summary>
        public string Color {get;set;}                                  // Attribute
    }

    [Serializable]
    public class User
    {
        public int UserId {get;set;}                                                    // Attribute
        public string Username {get;set;}                                               // Attribute
        public string FirstName {get;set;}                                              // Attribute
        public string LastName {get;set;}                                               // Attribute
        /// <summary>
        /// PhotoAttachmentId is a plain int that reads 0 when unset. It is held apart from the
        /// Photo reference, and nothing here keeps the two matching.
        /// </summary>
        public int PhotoAttachmentId { get; set; }                                      // Attribute
        public DateTime LastModify {get;set;}                                           // Attribute
        public UserProfile UserProfile {get;set;}                                       // Attribute
        public string Password {get;set;}                                               // Attribute
        public bool Enabled {get;set;}                                                  // Attribute
        /// <summary>
        /// LastAccessDate is nullable, so it can be absent, unlike the non-nullable LastModify.
        /// </summary>
        public DateTime? LastAccessDate {get;set;}                                      // Attribute
        public string Note {get;set;}                                                   // Attribute
        public string Street {get;set;}                                                 // Attribute
        public string City {get;set;}                                                   // Attribute
        public string PostalCode {get;set;}                                             // Attribute
        public string Country {get;set;}                                                // Attribute
        public string Telefone1 {get;set;}                                              // Attribute
        public string Telefone2 {get;set;}                                              // Attribute
        public string Telefone3 {get;set;}                                              // Attribute
        public string Email1 {get;set;}                                                 // Attribute
        public string Email2 {get;set;}                                                 // Attribute
        public string Email3 {get;set;}                                                 // Attribute
        public string Fax {get;set;}                                                    // Attribute
        public string Man_Name {get;set;}                                               // Attribute
        public string Man_VATNumber {get;set;}                                          // Attribute
        /// <summary>
        /// Group is not created by a constructor, so it is null until assigned.
        /// </summary>
        public List<Group> Group {get;set;}                                             // Collection (User indexer: UserId, joinTable=GroupUserRel, attrs=[GRU_GrpId, GRU_UsrId])
        public virtual Attachment Photo { get; set; }                                   // Collection
    }
}
