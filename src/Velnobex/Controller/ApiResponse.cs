/*
 * Two API response shapes that both carry StatusCode and Log. Result is a raw string in
 * ApiResponse and a CardOP in ApiResponseCard.
 */
using System;
using Velnobex.Models;
using System.Text.Json;

namespace Velnobex.Controller
{
    public class ApiResponse
    {
        public String Result { get; set; }
        public int StatusCode { get; set; }
        public string Log { get; set; }
    }

    public class ApiResponseCard
    {
        public CardOP Result { get; set; }
        public int StatusCode { get; set; }
        public string Log { get; set; }
    }

}
