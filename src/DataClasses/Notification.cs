/*
 * Holds a notification rule for data binding and lets the user switch its push delivery on or off.
 * Active is computed from whether the push contact, looked up in the shared ProgramData.Contacts,
 * is listed among the reaction's contact ids. CommandSend asks the server to flip that state, then
 * edits the local id list to match and raises a change for Active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using AlsaRex.Model;
using AlsaRex.Helpers;

namespace AlsaRex.DataClasses
{
    public class Notification : INotifyPropertyChanged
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


        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<int>    UnitIds { get; set; }
        public List<Condition> Conditions { get; set; }
        public Reaction Reaction { get; set; }
        public Boolean Enabled { get; set; }
        public DateTime Created { get; set; }
        public DateTime Edited { get; set; }
        public int TimezoneOffset { get; set; }
        public string Locale { get; set; }
        public int OwnerId { get; set; }

        public Boolean Active
        {
            get
            {
                // Without a reaction or its contact list, push delivery counts as off.
                if(Reaction == null || Reaction.ContactIds == null)
                    return false;

                // The first contact of push type is taken; with none, Active is false.
                Contact PushContact = ProgramData.Contacts.FirstOrDefault(c => c.Type == ContactType.TE_PUSH);
                if (PushContact == null)
                    return false;

                return Reaction.ContactIds.Contains(PushContact.Id);
            }
        }

        public Command CommandSend
        {
            get
            {
                // Each read of the property builds a new command.
                return new Command(async () =>
                {
                    try
                    {
                        // The server is asked for the opposite of the current state.
                        Boolean mode = await HttpRest.SetNotifications(this.Id, !Active);
                        if (mode == true)
                        {
                            Contact PushContact = ProgramData.Contacts.FirstOrDefault(c => c.Type == ContactType.TE_PUSH);
                            if (PushContact == null)
                                return;

                            // Active still reports the old state here, so an active rule loses the
                            // push id and an inactive one gains it.
                            if (Active == true)
                                this.Reaction.ContactIds.Remove(PushContact.Id);
                            else
                                this.Reaction.ContactIds.Add(PushContact.Id);
                            // Active has no setter, so its change must be raised by hand once the
                            // list is edited.
                            SendPropChanged("Active");
                        }
                    }
                    catch { }
                });
            }
        }
    }
}
