/*
 * Row object for the diagnostics list. It snapshots an event as its runtime type name, its
 * ToString text and the time it was wrapped, and each property raises change notifications under
 * the same key it is exported with.
 */
using Amazon.CloudDrive.Services.Events;
using Foundation;

namespace Amazon.CloudDrive.Diagnostics
{
    public class ReceivedEvent : NSObject
    {
        [Export("Name")]
        public string Name
        {
            get => _name;

            set
            {
                WillChangeValue("Name");
                _name = value;
                DidChangeValue("Name");
            }
        }

        [Export("Value")]
        public string Value
        {
            get => _value;

            set
            {
                WillChangeValue("Value");
                _value = value;
                DidChangeValue("Value");
            }
        }


        [Export("Timestamp")]
        public NSDate Timestamp
        {
            get => _timestamp;

            set
            {
                WillChangeValue("Timestamp");
                _timestamp = value;
                DidChangeValue("Timestamp");
            }
        }

        private string _name;
        private string _value;
        private NSDate _timestamp;

        public ReceivedEvent(ICloudDriveEvent e)
        {
            // The stamp records when the event was wrapped; the view model wraps events after
            // buffering, so it can trail the event by up to a second.
            Timestamp = NSDate.Now;
            Name = e.GetType().Name;
            Value = e.ToString();
        }
        
        public ReceivedEvent(ITransferEvent e)
        {
            Timestamp = NSDate.Now;
            Name = e.GetType().Name;
            Value = e.ToString();
        }
    }
}
