/*
 * Entry subclass with an OnBackSpace event, which callers raise through OnBackSpacePressed.
 */
using System;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class CustomEntryCode : Entry
    {
        public delegate void BackSpaceEventHandler(object sender, EventArgs e);
        public event BackSpaceEventHandler OnBackSpace;
     
        
        public CustomEntryCode()
        {
            
        }
        /// <summary>
        /// Raises OnBackSpace only when a handler is attached. Handlers receive null for both
        /// sender and event args.
        /// </summary>
        public void OnBackSpacePressed()
        {
            
            if (OnBackSpace != null)
                OnBackSpace(null, null);
        }
    }
    
}
