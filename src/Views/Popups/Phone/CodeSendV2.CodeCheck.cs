/*
 * Validates a verification code once the sixth digit box receives text, choosing one of three
 * paths. When isCodeForFirebase and SendMsjForFirebase are both set, the code is checked by the
 * ISendMsjFireBase service obtained from DependencyService. When only isCodeForFirebase is set,
 * the code is compared with CodeGenerated and then confirmed with UsuariosController.ValidateCode.
 * Otherwise the server check runs directly. A loader popup covers the work, and the ValidateAction
 * flag keeps a second validation from starting while one is still running.
 */
using System;
using System.Linq;
using Velnobex.Controller;
using Velnobex.Clases;
using Velnobex.Controls;
using Velnobex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Velnobex.Interfaces;

namespace Velnobex.Views.Popups.Phone
{
    public partial class CodeSendV2
    {
        private async void entryDigit6_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps only the last character, so typing "47" into the box leaves "7". Assigning
            // Text raises TextChanged again with that single digit, and ValidateAction stops that
            // second event from starting another validation.
            entryDigit6.Text = string.IsNullOrEmpty(e.NewTextValue) ? string.Empty : e.NewTextValue.Last().ToString();
            // The loader is created before the try block so the catch block can refer to it.
            var loader = Methods.Loader();
            try
            {
                // Clearing the box produces an empty value, which skips validation entirely.
                if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue) && !ValidateAction)
                {
                    ValidateAction = true;
                    await PopupNavigation.Instance.PushAsync(loader);
                    // Empty boxes add nothing to the string, so the joined code can be shorter
                    // than six characters if earlier boxes were left blank.
                    string codeUser = entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text + entryDigit6.Text;

                    if (isCodeForFirebase)
                    {
                        if(SendMsjForFirebase)
                        {
                            //En caso que el usuario haya enviado un SMS directamente con Firebase y este vaya a enviar su número de celular al servidor
                            //es aqui donde se validará el código de Firebase ingresado
                            var auth = DependencyService.Get<ISendMsjFireBase>();
                            // The result is compared with true before it is treated as a valid
                            // code.
                            var validate = await auth.VerifyCodeAsync(codeUser);
                            if(validate == true) //validación del código
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                // SetNumberServer runs after the loader is removed. SendCodeServer
                                // runs only when the runtime platform string is "iOS".
                                SetNumberServer(); 
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    SendCodeServer(codeUser);
                                }
                            }
                            else
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto.", Type.Error));
                            }

                            // The flag is cleared on both the valid and invalid outcomes so the
                            // user can enter the code again.
                            ValidateAction = false;
                        }
                        else //En otro caso, cuando se envia un código guardado en servidor
                        {
                            // A code that differs from CodeGenerated is rejected locally, without
                            // a server call. Because this path returns early, it removes the
                            // loader and clears the flag itself.
                            if (!codeUser.Equals(CodeGenerated))
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto.", Type.Error));
                                ValidateAction = false;
                                return;
                            }

                            // The request carries the current user's email and the code, with
                            // celular set to null.
                            var transValidate = await UsuariosController.ValidateCode(new VerificarCodigo
                            {
                                correo = AppEnvironment.MiUsuario.Usuario.correo,
                                codigoVerificacion = codeUser,
                                celular = null
                            });

                            if (transValidate.IsSuccess())
                            {
                                if (transValidate.Result.Result.valido == true)
                                {
                                    SetNumberServer();
                                    if (Device.RuntimePlatform == "iOS")
                                    {
                                        SendCodeServer(codeUser);
                                    }
                                }
                                else
                                {
                                    // When the response is not valid and the status is 403, the
                                    // message reports the number as already registered. Any other
                                    // invalid response is reported as a wrong or expired code.
                                    if(transValidate.Result.StatusCode == 403)
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El número ingresado ya esta registrado. Ingresa uno nuevo", Type.Error));
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto o ha expirado.", Type.Error));
                                    }
                                }
                            }

                            // In this branch the loader is removed after any alert has been
                            // pushed, and also when the transaction did not succeed.
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            ValidateAction = false;
                        }
                    }
                    else
                    {
                        var transValidate = await UsuariosController.ValidateCode(new VerificarCodigo
                        {
                            celular = null,
                            codigoVerificacion = codeUser,
                            correo = AppEnvironment.MiUsuario.Usuario.correo
                        });

                        if (transValidate.IsSuccess())
                        {
                            // A successful transaction can still carry a null inner result. In
                            // that case the Log text from the response is shown as the error.
                            if (transValidate.Result.Result != null)
                            {
                                if (transValidate.Result.Result.valido == true)
                                {
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    SetNumberServer();
                                }
                                else
                                {
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El código ingresado es incorrecto o ha expirado.", Type.Error));
                                }
                            }
                            else
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new AlertDialog(transValidate.Result.Log, Type.Error));
                            }
                        }
                        else
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            // A failed transaction is reported with a generic retry message.
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al validar el código, reintenta más tarde.", Type.Error));
                        }

                        // The flag is reset after every outcome of the direct server path.
                        ValidateAction = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception thrown in the paths above removes the loader, shows the generic
                // error and clears ValidateAction so that a new digit can start validation again.
                await PopupNavigation.Instance.RemovePageAsync(loader);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al validar el código, reintenta más tarde.", Type.Error));
                ValidateAction = false;
            }
        }
    }
}
