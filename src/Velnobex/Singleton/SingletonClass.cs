/*
 * Holds one shared instance that caches an identifier stored in device Preferences, along with
 * card and selection values for the session. getInstance creates the instance lazily, Clean drops
 * it so the next access builds a fresh one, and SaveIDOP writes the identifier to both the cache
 * and storage.
 */
using System;
using System.Collections.Generic;
using Velnobex.Models;
using Xamarin.Essentials;

namespace Velnobex.Singleton
{
    public class SingletonClass
    {
        // Singleton instance. 
        static SingletonClass SingleInstance;
       
      private  string idOP;


        private SingletonClass() { }

        private object lockObject = new object();
        public string idOpenPayx { get; internal set; }
        public string IdCardSelected { get; internal set; }
        public List<CardOP> lisrCards { get; internal set; }



        public void Clean() {
            lisrCards?.Clear();
            idOP = null;
            lisrCards = null;
            // Only the static reference is cleared. Callers already holding the old object keep
            // it, while getInstance hands out a new, empty one.
            SingleInstance = null;
        }

        public string id_OpenPay
        {
            get
            {
                // A null cache triggers a Preferences read. If nothing is stored, the value stays
                // null and the read repeats on the next access.
                if(idOP == null)
                {
                    idOP = Preferences.Get(ID_OP, null);
                }

                return idOP;
            }
        }

        // The public API that is used to access the class instance.
        public static SingletonClass getInstance
        {
            get
            {
                // Create the instance if it hasn't been created yet.
                if (SingleInstance == null)
                {
                    SingleInstance = new SingletonClass();
                }
                return SingleInstance;
            }
            set { }
        }
        public const String ID_OP= "XXXXXXX";

        internal void SaveIDOP(string id)
        {
            idOP = id;
            // The cache is set too, so id_OpenPay returns the new value without reading storage
            // again.
            Preferences.Set(ID_OP, id);
        }
    }

}
