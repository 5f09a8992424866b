/*
 * Lets a caller start a coroutine and read back a typed result. StartCoroutine<T> wraps the given
 * routine in Coroutine<T>.InternalRoutine and starts the wrapper on the MonoBehaviour. The wrapper
 * steps the inner routine by hand, passes its yields on to Unity, and stops at the first yielded
 * object whose type is exactly T, storing it as Value.
 */
using UnityEngine;
using System.Collections;

// 从http://stackoverflow.com/questions/24285266/convert-any-coroutine-method-to-a-callable-method
// 来处理Coroutine指针获取不到的情况
public class Coroutine<T> : System.IDisposable where T : class
{
	private T returnVal;
	private System.Exception e; 
	public UnityEngine.Coroutine coroutine;

	public Coroutine() {
	}

	public T Value
	{ 
		get
		{
			if (this.e != null )
            {
                throw this.e;
            }
			return this.returnVal; 
		} 
	}

	public IEnumerator InternalRoutine(IEnumerator coroutine)
	{
		while(true)
		{
			try
			{
				// An exception from the inner routine is caught and kept, ends the wrapper, and is
				// rethrown when Value is read.
				if (!coroutine.MoveNext())
				{
                    break;
                }

            }
			catch(System.Exception e)
			{
				this.e = e;
				break;
			}
			
			object yielded = coroutine.Current;
			// The type check is exact, so an object of a subclass of T is passed on as an ordinary
			// yield; if nothing matches, Value stays null.
			if (yielded != null && yielded.GetType() == typeof(T))
			{
				this.returnVal = (T)yielded;
				yield break;
			}
			
			yield return coroutine.Current;
		}
	}
	
	public void Dispose()
	{
		returnVal = null;
		coroutine = null;
    }
}

////////////////////////
// extension to MonoBehavior
//////////////////////////

public static class MonoBehaviorExt
{
    public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour obj, IEnumerator coroutine) where T : class
    { 
		var co = new Coroutine<T>();
		co.coroutine = obj.StartCoroutine(co.InternalRoutine(coroutine)); 
		return co; 
	}
}
