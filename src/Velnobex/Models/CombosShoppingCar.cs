namespace Velnobex.Models
{
    public class CombosShoppingCar : ComboShoppingCar
    {
        /// <summary>
        /// The parameterless constructor lets LiteDB and serializers create instances.
        /// </summary>
        public CombosShoppingCar() { }

        /// <summary>
        /// Copies from the given Combo through the base constructor.
        /// </summary>
        public CombosShoppingCar(Combo result) : base(result) { }

        // LiteDB 5 names fields case-insensitively: Combo's ID (its _id) resolves here, not beside the _ID members.
        public new int ID { get => base.ID; set => base.ID = value; }
    }
}
