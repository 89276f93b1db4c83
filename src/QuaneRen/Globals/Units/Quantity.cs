/*
 * Immutable decimal value tagged with its kind. Weight is the only kind, and the tests read whole
 * gram values such as 1250.
 */
namespace QuaneRen.Globals.Units
{
    public class Quantity
    {
        public enum QuantityTypes
        {
            Weight
        }

        private readonly decimal _value;
        private readonly QuantityTypes _type;

        public Quantity(decimal value, QuantityTypes type)
        {
            _value = value;
            _type = type;
        }

        public decimal Value
        {
            get { return _value; }
        }

        public QuantityTypes Type
        {
            get { return _type; }
        }
    }
}
