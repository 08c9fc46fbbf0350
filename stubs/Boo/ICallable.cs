// Stand-in for the Boo runtime (Boo.Lang.ICallable): the interface of Boo's callable objects.
namespace Boo.Lang
{
    public interface ICallable
    {
        object Call(object[] args);
    }
}
