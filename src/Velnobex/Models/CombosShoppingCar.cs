namespace Velnobex.Models
{
    public class CombosShoppingCar : ComboShoppingCar
    {
        public CombosShoppingCar() { }

        public CombosShoppingCar(Combo result) : base(result) { }
    }
}
