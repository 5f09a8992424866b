// Object kept in a SimplePool: Reset is called when it goes back to the pool and must clear it.
public interface IResetable
{
	void Reset();
}
