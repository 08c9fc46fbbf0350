/// <summary>
/// Gives each manager type a static inst, which OnInit sets to the instance being initialised.
/// </summary>
public abstract class Mgr<T> : IMgr 
{
  public static T inst = default(T);

  public override void OnInit() 
  { 
    base.OnInit();
    inst = (T)((object)this);
  }
}
