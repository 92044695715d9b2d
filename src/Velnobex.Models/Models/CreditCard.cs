/*
 * Nests InfoCard, the card data the app holds: number, holder name, expiry both as month and year
 * and as one string, type, brand, bank code and name, and charge and payout permissions. Selected
 * and CardImage carry a selection flag and a Xamarin.Forms ImageSource, which ties this model to
 * that library.
 */
using System;
using Xamarin.Forms;

namespace Velnobex.Models
{
    public class CreditCard
    {

        public class InfoCard
        {
            public int ID { get; set; }
            public string CardId { get; set; }
            public string NumberCard { get; set; }
            public string Name { get; set; }            
            public string ExpiredMonth { get; set; }
            public string ExpiredYear { get; set; }
            public string ExpiredDate { get; set; }
            public string TypeCard { get; set; }
            public bool AllowsCharges { get; set; }
            public bool AllowsPayouts { get; set; }           
            public string Brand { get; set; }
            public string Bank_Code { get; set; }
            public string Bank_Name { get; set; }

            public DateTime CreationDate { get; set; }


            public bool Selected { get; set; }
           public  ImageSource CardImage { get; set; }
        }
    }
}
