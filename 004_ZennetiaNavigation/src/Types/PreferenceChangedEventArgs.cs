/*
 * Event data that carries the key of the preference whose value changed.
 */
using System;

namespace Zennetia.Navigation.Types
{
    public class PreferenceChangedEventArgs : EventArgs
    {
        private string _key;

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }


        public PreferenceChangedEventArgs(string key)
        {
            _key = key;
        }
    }
}
