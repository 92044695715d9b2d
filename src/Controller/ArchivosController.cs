/*
 * Uploads a file's bytes to the API under one of three folders: client photos, chat images or
 * article images. Every method builds the URL from APIService.URL, a folder segment and the file
 * name, then sends it through the same APIService.SendProfilePhoto call.
 */
using System.Threading.Tasks;
using Velnobex.Services;
using Velnobex.Clases;

namespace Velnobex.Controller
{
    public class ArchivosController
    {
        public static async Task<Transaction<Transaction<string>>> SendProfilePhoto(string filename, byte[] filearray)
        {
            var res = await APIService.SendProfilePhoto(APIService.URL + "/api/Archivos/Clientes/" + filename, filename, filearray);
            return res;
        }

        public static async Task<Transaction<Transaction<string>>> SendImageChat(string filename, byte[] filearray)
        {
            // The profile-photo upload call is reused here, so only the Chats path segment differs
            // from a client photo upload.
            var res = await APIService.SendProfilePhoto(APIService.URL + "/api/Archivos/Chats/" + filename, filename, filearray);
            return res;
        }

        public static async Task<Transaction<Transaction<string>>> SendImageArticle(string filename, byte[] filearray)
        {
            var res = await APIService.SendProfilePhoto(APIService.URL + "/api/Archivos/Articulos/" + filename, filename, filearray);
            return res;
        }
    }
}
