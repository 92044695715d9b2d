/*
 * Plain data holder for one timeline entry: a time text, a description, and whether that entry is
 * active.
 */
namespace Velnobex.ViewModels
{
    public class TimelineModel
    {
        #region Variables
        public string Hora { get; set; }
        public string Descripcion { get; set; }
        public bool StatusActive { get; set; }
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public TimelineModel()
        {

        }
    }
}
