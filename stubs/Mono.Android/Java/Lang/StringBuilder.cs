// Stand-in for Java.Lang.StringBuilder (Mono.Android): ctor, Append(string), ToString().
namespace Java.Lang
{
    public sealed class StringBuilder : Object
    {
        private readonly System.Text.StringBuilder _sb = new System.Text.StringBuilder();

        /// <summary>
        /// Only this overload exists; Java's StringBuilder also appends other types.
        /// </summary>
        public StringBuilder Append(string str)
        {
            _sb.Append(str);
            return this;
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }
}
