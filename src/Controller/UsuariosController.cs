/*
 * Maps the client app's account operations (sign-up, login and logout, verification codes,
 * password recovery, guest sessions, phone changes, Apple sign-in and account removal) to backend
 * routes through APIService's Get, Post, Put or Delete. When the type argument is itself a
 * Transaction, callers get two levels: the outer one from APIService and the inner one parsed from
 * the response body. Path segments are built by string interpolation, so values enter the URL
 * as-is unless a method encodes them. Only LoginCliente changes its argument before sending.
 */
using NodaTime;
using Velnobex.Clases;
using Velnobex.Models;
using Velnobex.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using System.Web;

namespace Velnobex.Controller
{
    /// <summary>
    /// Holds no state; every method is static, and besides their arguments, only CodeSend and
    /// ExisitCorreoClienteSocial read AppEnvironment.
    /// </summary>
    public class UsuariosController
    {
        /// <summary>
        /// This is the only Post here given an extra argument (45); the other calls pass 0 and 30
        /// or nothing.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> Register(NuevoCliente nuevoCliente, Guid idSocio)
        {
            return await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Usuarios/Cliente/SignUp/{idSocio}", nuevoCliente, 45);
        }

        /// <summary>
        /// The type argument is a bare bool, so the body is read as a plain boolean and there is a
        /// single Transaction level.
        /// </summary>
        public static async Task<Transaction<bool>> ExistsEmail(string email, Guid idSocio)
        {
            // The email goes into the path unencoded; GetSessionLogout is the method that
            // URL-encodes its segments.
            return await APIService.Get<bool>($"{APIService.URL}/api/Usuarios/ExistsCorreo/{email}/{idSocio}", 0, 30);
        }
        public static async Task<Transaction<bool>> ExistsEmailCliente(string email)
        {
            return await APIService.Get<bool>($"{APIService.URL}/api/Usuarios/ExistsCorreoCliente/{email}", 0, 30);
        }

        /// <summary>
        /// Same route as GetCodeVerify(string): the phone number is the last path segment and the
        /// body is null.
        /// </summary>
        public static async Task<Transaction<Transaction<string>>> RecoverPassword(string celular)
        {

            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/CodigoVerificacion/SMS/{celular}", null, 0, 30);
        }
        /// <summary>
        /// Sends UsuarioRecuperacion as the PUT body, with idSocio in the path.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> RecoverPassword(UsuarioRecuperacion usuario, Guid idSocio)
        {

            return await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Usuarios/ActualizarContrasena/{idSocio}", usuario, 0, 30);
        }

        public static async Task<Transaction<Transaction<CodigoValidado>>> ValidateCode(VerificarCodigo verificarCodigo)
        {

            return await APIService.Put<Transaction<CodigoValidado>>($"{APIService.URL}/api/Usuarios/ValidarCodigo", verificarCodigo, 0, 30);
        }

        /// <summary>
        /// Fills parametros before sending. OS is set from Device.RuntimePlatform, compared against
        /// the Xamarin.Forms names "iOS" and "Android", and on any other platform OS keeps what the
        /// caller set. idSocio always overwrites the value in parametros. Both changes stay visible
        /// on the caller's object.
        /// </summary>
        public static async Task<Transaction<Transaction<LogInCliente>>> LoginCliente(LogInParametros parametros, Guid idSocio)
        {
            if (Device.RuntimePlatform=="iOS")
            {
                parametros.OS = MobileOperatingSystemType.IOS;
            }
            else if (Device.RuntimePlatform == "Android")
            {
                parametros.OS = MobileOperatingSystemType.ANDROID;
            }
            parametros.idSocio = idSocio;
            return await APIService.Put<Transaction<LogInCliente>>($"{APIService.URL}/api/Usuarios/Cliente/LogIn", parametros, 0, 30);
        }

        public static async Task<Transaction<Transaction<bool>>> LogOut(UsuarioLogOut usuarioLogOut)
        {
            return await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Usuarios/Cliente/Cuenta/LogOut", usuarioLogOut, 0, 30);
        }
        public static async Task<Transaction<Transaction<string>>> GetVerifyCode(string email, Guid idSocio)
        {
            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/GenerarCodigoActivacion/{email}/{idSocio}", null, 0, 30);
        }

        public static async Task<Transaction<Transaction<string>>> ActivateAccount(CodigoVarificacion codigoVarificacion)
        {
            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/Cuenta/ActivarCuenta", codigoVarificacion, 0, 30);
        }

        public static async Task<Transaction<Transaction<LogInCliente>>> GetInfoByEstado(string estado)
        {
            // estado is a path segment and no body is sent; this method and LoginByEstado use
            // APIService's default arguments.
            return await APIService.Put<Transaction<LogInCliente>>($"{ APIService.URL}/api/Usuarios/Cliente/Login/InfoByEstado/{estado}", null);
        }

        public static async Task<Transaction<Transaction<LogInCliente>>> LoginByEstado(LogInClienteParametros parametros)
        {
            return await APIService.Put<Transaction<LogInCliente>>($"{APIService.URL}/api/Usuarios/Cliente/LoginByEstado", parametros);
        }

        /// <summary>
        /// Single-level reply: the body is parsed directly as LogInCliente.
        /// </summary>
        public static async Task<Transaction<LogInCliente>> LoginInfo(LogInInfoCliente loginInfo)
        {
            return await APIService.Put<LogInCliente>($"{APIService.URL}/api/Usuarios/Cliente/LogIn/Info", loginInfo, 0, 30);
        }

        public static async Task<Transaction<Transaction<CodigoValidacionSMS>>> GetCodeSMS(string celular, Guid idSocio)
        {
            return await APIService.Put<Transaction<CodigoValidacionSMS>>($"{APIService.URL}/api/Usuarios/CodigoActivacionSMS/{celular}", null, 0, 30);
        }

        /// <summary>
        /// The user id and the new number are both path segments; no body argument is passed.
        /// </summary>
        public static async Task<Transaction<Transaction<string>>> CambioTelefono(string id_usuario, string celular)
        {
            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/CambioTelefono/{id_usuario}/{celular}");
        }


        /// <summary>
        /// Metodo para obtener código de verificación a un correo o celular,
        /// dependerá del parámetro que reciba o puede ser ambas
        /// </summary>
        /// <param name="usuario_Tel_or_Email"></param>
        /// <returns></returns>
        public static async Task<Transaction<Transaction<string>>> GetCodeVerify(string usuario_Tel_or_Email)
        {
            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/CodigoVerificacion/SMS/{usuario_Tel_or_Email}", null, 0, 30);
        }

        /// <summary>
        /// Metodo para obtener código de verificación a un correo o celular
        /// </summary>
        /// <param name="email"></param>
        /// <param name="telefono"></param>
        /// <param name="idSocio"></param>
        /// <returns></returns>
        public static async Task<Transaction<Transaction<string>>> GetCodeVerify(string email, string telefono, Guid idSocio)
        {
            // All three values are path segments, so an empty email or phone produces "//" in the
            // URL.
            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/CodigoVerificacion/SMS/V2/{email}/{telefono}/{idSocio}", null, 0, 30);
        }
        
        
        /// <summary>
        /// Same parameters as the V2 overload but on the V3 route, which CodeSend also calls.
        /// </summary>
        public static async Task<Transaction<Transaction<string>>> GetCodeVerifyv3(string email, string telefono, Guid idSocio)
        {
            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/CodigoVerificacion/SMS/V3/{email}/{telefono}/{idSocio}", null, 0, 30);
        }


        public static async Task<Transaction<Transaction<LogInInvitado>>> GetInvitado(LoginInvitadoParametros parametros)
        {
            // Opens a guest session; the LogInInvitado comes back in the inner Transaction.
            return await APIService.Post<Transaction<LogInInvitado>>($"{ APIService.URL}/api/Usuarios/Invitados/Sesion", parametros);
        }

        public static async Task<Transaction<Transaction<bool>>> DeleteSesionOfInvited(Guid token)
        {
            // The Guid is written in its default hyphenated form, such as
            // 3f2504e0-4f89-11d3-9a0c-0305e82c3301.
            return await APIService.Delete<Transaction<bool>>($"{ APIService.URL}/api/Usuarios/Invitados/Sesion/{token}");
        }

        public static async Task<Transaction<Transaction<bool>>> SendInfoInvited(float lat, float lng)
        {
            // FormattableString.Invariant formats the coordinates with the invariant culture, so
            // 19.43 stays "19.43" on a device whose culture uses a decimal comma, where plain
            // interpolation would give "19,43". Negative values keep their sign, such as -99.13.
            return await APIService.Post<Transaction<bool>>(FormattableString.Invariant($"{APIService.URL}/api/Usuarios/Invitados/Sesion/{lat}/{lng}"));
        }
        public static async Task<Transaction<Transaction<ClienteInfoRegistro>>> ExisitCorreoClienteSocial(string correo)
        {
            // Takes the id from AppEnvironment.IdSocio instead of a parameter.
            return await APIService.Get<Transaction<ClienteInfoRegistro>>($"{ APIService.URL}/api/Usuarios/Cliente/Cuenta/RegistroManual/{correo}/{AppEnvironment.IdSocio}");
        }

        public static async Task<Transaction<Transaction<int>>> GetDelayTime()
        {

            // The value arrives as the inner Transaction's int and is passed back without
            // conversion.
            return await APIService.Get<Transaction<int>>($"{APIService.URL}/api/Usuarios/TiempoEspera");
        }

        public static async Task<Transaction<Transaction<bool>>> SendCorreoMail(int idUsuario, string codigo)
        {
            // The user id and codigo are inserted into the path unencoded.
            return await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Usuarios/CodigoVerificacion/Correo/{idUsuario}/{codigo}");
        }
        /// <summary>
        /// Enviar el código de verificación a un usuario por numero
        /// </summary>
        /// <param name="idUsuario"></param>
        /// <param name="codigo"></param>
        /// <returns></returns>
        public static async Task<Transaction<Transaction<bool>>> SendCodeSMS(int idUsuario, string codigo)
        {
            return await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Usuarios/CodigoVerificacion/SMS/{idUsuario}/{codigo}");
        }
        /// <summary>
        /// Añadir o actualiza el número celular a un usuario
        /// </summary>
        /// <param name="idUsuario"></param>
        /// <param name="celular"></param>
        /// <param name="idPrefijo"></param>
        /// <returns></returns>
        public static async Task<Transaction<Transaction<bool>>> SetCelularUser(int idUsuario, string celular, int idPrefijo)
        {
            return await APIService.Put<Transaction<bool>>($"{APIService.URL}/api/Usuarios/Celular/{idUsuario}/{celular}/{idPrefijo}");
        }
        /// <summary>
        /// Verifica si eciste el número de celular
        /// </summary>
        /// <param name="celular"></param>
        /// <param name="IdSocio"></param>
        /// <returns></returns>
        public static async Task<Transaction<Transaction<bool>>> ExistsCelular(string celular,Guid IdSocio)
        {
            return await APIService.Get<Transaction<bool>>($"{APIService.URL}/api/Usuarios/ExistsCelular/{celular}/{IdSocio}");
        }
        /// <summary>
        /// Solicitar codigo de verificación para un número telefonico nuevo
        /// </summary>
        /// <param name="celular"></param>
        /// <param name="IdSocio"></param>
        /// <returns></returns>
        public static async Task<Transaction<Transaction<string>>> CodeSend(string celular, Guid IdSocio)
        {
            // Reads the signed-in user's email from AppEnvironment.MiUsuario.Usuario, so a loaded
            // user is required. It calls the same V3 route as GetCodeVerifyv3, with the phone
            // number supplied by the caller.
            return await APIService.Put<Transaction<string>>($"{APIService.URL}/api/Usuarios/CodigoVerificacion/SMS/V3/{AppEnvironment.MiUsuario.Usuario.correo}/{celular}/{IdSocio}");
        }

        public static async Task<Transaction<Transaction<bool>>> RegisterAppleUser(ClienteSignUpApple clienteSignUpApple, Guid idSocio)
        {
            // Apple sign-up and login take idSocio in the path, while the Apple logout route takes
            // only the user id.
            return await APIService.Post<Transaction<bool>>($"{ APIService.URL}/api/Usuarios/Cliente/Apple/SignUp/{idSocio}", clienteSignUpApple);
        }

        
        public static async Task<Transaction<Transaction<LogInCliente>>> LoginAppleUser(LogInApple logInApple, Guid idSocio)
        {
            return await APIService.Put<Transaction<LogInCliente>>($"{ APIService.URL}/api/Usuarios/Cliente/Apple/LogIn/{idSocio}", logInApple);
        }
        
        public static async Task<Transaction<Transaction<bool>>> LogoutAppleUser(string userId)
        {
            return await APIService.Put<Transaction<bool>>($"{ APIService.URL}/api/Usuarios/Cliente/Apple/Cuenta/LogOut/{userId}");
        }

        public static async Task<Transaction<Transaction<bool>>> GetSessionLogout(string email, string password, int userType, Guid IdSocio)
        {
            return await APIService.Get<Transaction<bool>>($"{APIService.URL}/api/Usuarios/Cliente/Valida/SesionActiva/{HttpUtility.UrlEncode(email)}/{HttpUtility.UrlEncode(password)}/{userType}/{IdSocio}");
        }

        public static async Task<Transaction<Transaction<bool>>> UnsubscribeClient(int idCliente, string password)
        {
            // The client id and password travel in the path of a POST that has no body.
            return await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Usuarios/Cliente/DarBaja/Informacion/{idCliente}/{password}");
        }

        public static async Task<Transaction<Transaction<bool>>> ReactivateClient(int idCliente)
        {
            // A POST with no body, carrying only the client id.
            return await APIService.Post<Transaction<bool>>($"{APIService.URL}/api/Usuarios/Cliente/Reactivar/Informacion/{idCliente}");
        }

        public static async Task<Transaction<Transaction<string>>> DateEliminationAccount(int idCliente)
        {
            // The result is a string in the inner Transaction and is passed back unparsed.
            return await APIService.Get<Transaction<string>>($"{APIService.URL}/api/Usuarios/Cliente/Informacion/DiasRestantes/{idCliente}");
        }
    }
}
