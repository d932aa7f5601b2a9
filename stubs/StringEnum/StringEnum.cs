// Stands in for the StringEnum package: a class whose static readonly fields act as enum members with string values.
namespace StringEnum
{
    public abstract class StringEnum<T> where T : StringEnum<T>, new()
    {
        private string _value;

        protected static T Create(string value)
        {
            var item = new T();
            ((StringEnum<T>)item)._value = value;
            return item;
        }

        public override string ToString() => _value;
    }
}
