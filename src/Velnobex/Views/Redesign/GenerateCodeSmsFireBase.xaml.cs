/*
 * Sends a verification code to the number typed into entryNum and checks the code typed into
 * entryCode, both through the platform's ISendMsjFireBase service, and writes the results only to
 * the console.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Interfaces;

namespace Velnobex.Views.Redesign
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenerateCodeSmsFireBase : ContentPage
    {
        
        public GenerateCodeSmsFireBase()
        {
            InitializeComponent();
        }

        private async void btnSendCode_Clicked(object sender, EventArgs e)
        {
            // Blank or whitespace-only input returns before the service is resolved, so nothing is
            // sent.
            if (string.IsNullOrWhiteSpace(entryNum.Text))
                return;

            var response = await DependencyService.Get<ISendMsjFireBase>().SendMsj(entryNum.Text);
            Console.WriteLine("Codigo enviado " + response);
        }

        private async void btnValidateCode_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryCode.Text))
                return;

            var response = await DependencyService.Get<ISendMsjFireBase>().VerifyCodeAsync(entryCode.Text);
            // A false result is ignored, and only success is logged.
            if (response)
            {
                Console.WriteLine("Succes");
            }


        }

    }
}
