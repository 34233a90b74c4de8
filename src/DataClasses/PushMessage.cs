/*
 * Holds one received push message for data binding, with derived display values: whether its unit
 * button shows and a local-time date label.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlsaRex.DataClasses
{
    public class PushMessage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SendPropChanged(string name)
        {
            OnPropertyChanged(name);
        }

        public int PushMessageId { get; set; }
        public int UserId { get; set; }
        public Int32? UnitId { get; set; }
        public DateTime MessageTime { get; set; }
        public string LongMessage { get; set; }
        public string ShortMessage { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }

        public Boolean ButtonVisible
        {
            // The button shows only when the message refers to a unit.
            get { return UnitId != null; }
        }

        public bool Selected  { get; set; }

        public string TitleDate
        {
            get
            {
                DateTime d = MessageTime;
                // ToLocalTime converts from UTC; a time of unspecified kind is treated as UTC,
                // while one already local is left unchanged.
                d = d.ToLocalTime();
                // Day, month and two-digit year, then 24-hour time.
                return d.ToString("dd.MM.yy HH:mm");
            }
        }

        public PushMessage()
        {
            Selected = false;
        }
    }
}
