// Stand-in for Java.Util.Jar.Attributes (Mono.Android): named only by a `using static` of the app.
namespace Java.Util.Jar
{
    public class Attributes : Java.Lang.Object
    {
    }
}
