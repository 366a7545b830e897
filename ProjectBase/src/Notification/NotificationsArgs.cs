/*
 * Only the three members marked DataMember are serialized, and Entries holds interface-typed
 * values, so each concrete entry type must be known to the serializer.
 */
namespace ProjectBase.Notification
{
    using System.Runtime.Serialization;

    [DataContract]
    public class NotificationsArgs
    {
        [DataMember]
        public IEntry[] Entries { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string NotificationName { get; set; }
    }
}
