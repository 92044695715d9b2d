/*
 * Shapes for deserializing a customer record returned by a payment API: contact data, default
 * source and contact ids, and nested lists of payment sources and shipping contacts.
 * ShippingContactsReturn and LineItemsReturn are pages with has_more, total and a list of
 * DatumReturn items. Each DatumReturn can nest its own line_items page. Nullable value types let
 * missing JSON fields stay null instead of becoming zero.
 */
using System.Collections.Generic;

namespace Velnobex.Models.Conekta
{
    public class CustomerReturn
    {
        public bool? livemode { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string default_shipping_contact_id { get; set; }
        public string id { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword be used as the property name "object".
        /// </summary>
        public string @object { get; set; }
        public int? created_at { get; set; }
        public bool? corporate { get; set; }
        public string custom_reference { get; set; }
        public string default_payment_source_id { get; set; }
        public PaymentSourcesReturn payment_sources { get; set; }
        public ShippingContactsReturn shipping_contacts { get; set; }
    }

    public class ShippingContactsReturn
    {
        public string @object { get; set; }
        public bool? has_more { get; set; }
        public int? total { get; set; }
        public List<DatumReturn> data { get; set; }
    }

    /// <summary>
    /// One item type is shared by shipping contacts and line items, so it mixes fields from both.
    /// </summary>
    public class DatumReturn
    {
        public string name { get; set; }
        public int? unit_price { get; set; }
        public int? quantify { get; set; }
        public string @object { get; set; }
        public string id { get; set; }
        public string parent_id { get; set; }
        public MetedataReturn meteData { get; set; }
        public AntifraudInfoReturn antifraud_info { get; set; }
        public bool? livemode { get; set; }
        public int? amount { get; set; }
        public string currency { get; set; }
        public int? amount_refunded { get; set; }
        public CustomerInfoReturn customer_info { get; set; }
        public int? created_at { get; set; }
        public int? updated_at { get; set; }
        public LineItemsReturn line_items { get; set; }
    }

    /// <summary>
    /// Declares no properties, so nothing inside the metadata object is kept when deserializing.
    /// </summary>
    public class MetedataReturn
    {
    }

    /// <summary>
    /// LineItemsReturn adds next_page_url to the paging fields that ShippingContactsReturn also
    /// has.
    /// </summary>
    public class LineItemsReturn
    {
        public string next_page_url { get; set; }
        public string @object { get; set; }
        public bool? has_more { get; set; }
        public int? total { get; set; }
        public List<DatumReturn> data { get; set; }
    }
}
