/*
 * Data shapes for the REST client: request bodies that carry a phone number, token, device info
 * and app version, and payload classes that are wrapped by the generic Responce base to form typed
 * responses. The payloads cover phone-code requests, sticker pack listings and push registrations.
 * Only SignOutRequest and CreateOrUpdateRegistrationRequest implement IRequest, and both expose
 * token as a property rather than a field. ReferalContact pairs a trimmed copy of a contact with a
 * creation time.
 */
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using System;

namespace Gem.Rest
{
    using System.Collections.Generic;

    public class ReferalContact
    {
        /// <summary>
        /// Builds a new Contact from only Id, DbId and Nickname and takes its Phone from newPhone,
        /// so the caller's Contact keeps its own phone. A null contact throws
        /// NullReferenceException when its Id is read.
        /// </summary>
        public ReferalContact(Contact contact, string newPhone, DateTime createdAt)
        {
            this.contact = new Contact();
            this.contact.Id = contact.Id;
            this.contact.DbId = contact.DbId;
            this.contact.Nickname = contact.Nickname;
            this.contact.Phone = newPhone;
            this.createdAt = createdAt;
        }
        public Contact contact { get; set; }
        public DateTime createdAt { get; set; }
    }

    public class RequestCodeResponce
    {
        public bool phoneRegistered;
        public string phoneCodeHash;
        public string guid;
    }

    /// <summary>
    /// Typed response for a phone-code request; the payload tells whether the phone is already
    /// registered and carries the code hash and guid.
    /// </summary>
    public class RequestCode : Responce<RequestCodeResponce> { }

    public class Sticker
    {
        public int id;
        public int index;
        public string fileName;
        public string customName;
        public string link;
    }
    public class StickersPacks
    {
        public string stickerPackGuid;
        public string name;
        public int index;
        /// <summary>
        /// The pack type reuses the MessageType enum from Gem.SQLite.BL.Enums.
        /// </summary>
        public MessageType packType;
        public string activeTabLink;
        public string passiveTabLink;
        public List<Sticker> stickers;
    }
    public class AllStickersPacks
    {
        public List<StickersPacks> stickersPacks;
    }
    /// <summary>
    /// Typed response holding every sticker pack, each with its own sticker list.
    /// </summary>
    public class AllStickersPacksResponce : Responce<AllStickersPacks>
    {

    }
    public class CreateOrUpdateRegistrationResponce
    {
        public string expirationDate;
        public string registrationId;
    }

    public class CreateOrUpdateRegistration : Responce<CreateOrUpdateRegistrationResponce>
    {

    }

    public class GetContactRequst {
public string phone; 
public string token; 

        public GetContactRequst(string phone, string token) {
        	this.phone = phone;
        	this.token = token;
        }
}


    public class SendCodeRequest {
public string phoneNumber; 
public string countryCode; 
public string appVersion; 

        public SendCodeRequest(string phoneNumber, string countryCode, string appVersion) {
        	this.phoneNumber = phoneNumber;
        	this.countryCode = countryCode;
        	this.appVersion = appVersion;
        }
}


    public class SignInRequest {
public string phone; 
public string token; 
public string deviceInfo; 
public string appVersion; 

        public SignInRequest(string phone, string token, string deviceInfo, string appVersion) {
        	this.phone = phone;
        	this.token = token;
        	this.deviceInfo = deviceInfo;
        	this.appVersion = appVersion;
        }
}


    public class SignOutRequest : IRequest {
public string pnsId; 

        public string token { get; set; }

        public SignOutRequest(string pnsId, string token) {
        	this.pnsId = pnsId;
        	this.token = token;
        }
}


    public class SignUpRequest {
public string phoneNumber; 
public string nickname; 
public string deviceInfo; 
public string phoneCode; 
public string guid; 
public string appVersion; 

        /// <summary>
        /// All six parameters are strings, so the compiler cannot catch swapped positional
        /// arguments; they are assigned in the order given.
        /// </summary>
        public SignUpRequest(string phoneNumber, string nickname, string deviceInfo, string phoneCode, string guid, string appVersion) {
        	this.phoneNumber = phoneNumber;
        	this.nickname = nickname;
        	this.deviceInfo = deviceInfo;
        	this.phoneCode = phoneCode;
        	this.guid = guid;
        	this.appVersion = appVersion;
        }
}


    public class CreateOrUpdateRegistrationRequest : IRequest {
public string pnsId; 
public string registrationId; 
public string platform; 
public string locale; 

        public string token { get; set; }

        /// <summary>
        /// The token is the third argument, between registrationId and platform, so the parameter
        /// order does not match the field order; positional callers must follow the parameter
        /// order.
        /// </summary>
        public CreateOrUpdateRegistrationRequest(string pnsId, string registrationId, string token, string platform, string locale) {
        	this.pnsId = pnsId;
        	this.registrationId = registrationId;
        	this.token = token;
        	this.platform = platform;
        	this.locale = locale;
        }
}
}
