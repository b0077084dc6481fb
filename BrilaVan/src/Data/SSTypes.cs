using System;
using System.Collections.Generic;

namespace BrilaVan.Data
{
    public interface ICustomerConfig {

        string email {get;set; }

        string password {get; set;}
    }

    /// <summary>
    /// A customer signing up or in: its password is the stored, encrypted one.
    /// </summary>
    public interface ICustomer : ICustomerConfig {
    }

    public interface ICarrier {

        string id {get;set;}

        string country {get;set;}

        string name {get;set;}

        string email {get;set; }
    }

    public interface IMonitorConfig {

        string id{get;set;}

        bool   enableUploadData {get;set;} 

        List<int> enabledAlertTypes {get;set;}

        List<int> enabledObjectTypes {get;set; }
    
    }

    /// <summary>
    /// A monitor extends its config, so any monitor can be passed where a config is expected.
    /// </summary>
    public interface IMonitor : IMonitorConfig {

        bool active{get;set;}

        string phone{get;set;}

        string email {get;set;}

        string carrierId {get;set;}

        string carrierEmail {get;set;}

    }

    /// <summary>
    /// typeId is the number held in a monitor's enabledAlertTypes list.
    /// </summary>
    public interface IAlertType
    {
        string id { get; set; }

        int typeId { get; set; }

        string name { get; set; }

        bool active {get;set;}

        bool advanced { get; set; }

        /// <summary>
        /// Holds the typeIds of related alert types.
        /// </summary>
        List<int> similarTypes {get;set;}
    }

    /// <summary>
    /// time, monitorId and the media URLs describe a single alert raised by a monitor.
    /// </summary>
    public interface IAlert{

        DateTime time {get;set;}

        string monitorId { get; set; }

        string audioUrl {get;set;}

        string camera0Url {get;set;}
        
        string camera1Url {get;set;}

        List<ISoundOfInterest> soundOfInterests {get;set;}

        List<IObjectOfInterest> objectOfInterests {get;set;}

    }

    /// <summary>
    /// stateCode and zipCode are kept as strings, so leading zeros are preserved.
    /// </summary>
    public interface IAddress
    {
        string name { get; set; }

        string street { get; set; }

        string apartment { get; set; }

        string city { get; set; }

        string stateCode  { get; set; }

        string zipCode { get; set; }
    }

    /// <summary>
    /// Billing info is itself an address and also carries a separate address property; the two can
    /// differ.
    /// </summary>
    public interface IBillingInfo : IAddress
    {
        string cardType { get; set; }

        string cardNumber { get; set; }

        string securityCode { get; set; }

        /// <summary>
        /// Month and year are plain ints; nothing here checks their range.
        /// </summary>
        int expirationMonth { get; set; }

        int expirationYear { get; set; }

        IAddress address { get; set; }
    }

    /// <summary>
    /// score is a double whose range is not set here.
    /// </summary>
    public interface ISoundOfInterest{

         int soiId {get;set;}

         string soiName {get;set;}

         double score {get;set;}
    }

    public interface IObjectOfInterest {
        int ooiId {get;set;}

        string ooiName {get;set;}
    }

    /// <summary>
    /// SoundEvent is a subset of sound events that are configured for capture
    /// on the monitor device. It contains both configurable data members that
    /// a user can configure and computed data members that record sound events, 
    /// event likelihoods, and relevant contextual information.
    /// 
    /// A SoundEvent has a key that is used to interface to client software that 
    /// understands that key. For example, a key might be dog_bark and a client 
    /// text may be "Dog Barked" hence the set of all sound events might be:
    /// 
    /// aKey -> aText
    /// -------------------------------------------
    /// "dog_bark" -> "Dog Barked"
    /// "air_horn" -> "Air Horn Heard"
    /// "fairy_chimes" -> "Fairy Chimes"
    /// "lawnmower" -> "Lawnmower Running"
    /// 
    /// SoundEvent keys uniquely describe the sounds that can be identified 
    /// by a SydaLor monitor device.
    /// </summary>
    public interface ISoundEvent
    {

        // Event Key Value used to identify an SydaLor Event
        string Key { get; }

        // System Time When Event Start Detected
        DateTime StartTime { get; }

        // System Time When Event Last Detected
        DateTime EndTime { get; set; }

        // A measure of how confident the system is in hearing this event. This is task specific.
        // It might be based on SNR, comparison to a trained SVM model, etc.
        double Probability { get; }

        // In place for future "how did we detec this" information.
        string Info { get; }
    }

    /// <summary>
    /// Key identifies the event and Name is its display text; only Enabled can be changed after
    /// creation.
    /// </summary>
    public interface ISoundEventConfig
    {
        string Key { get; }

        string Name { get; }

        bool Enabled { get; set; }
    }
}
