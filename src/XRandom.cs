// Seeded random numbers (xorshift32): the same seed gives the same sequence, so a combat run
// again with its seed comes out the same. Seeds are positive int values, as the server stores them.
public class XRandom
{
	uint m_state = 1;

	public static XRandom NewXRandom()
	{
		XRandom r = new XRandom();
		r.InitSeed();
		return r;
	}

	// Starts a new sequence from a fresh seed and returns that seed.
	public uint InitSeed()
	{
		uint seed = (uint)GlobalManager.random.Next(1, int.MaxValue);
		SetSeed(seed);
		return seed;
	}

	public void SetSeed(uint seed)
	{
		m_state = (seed == 0) ? 1 : seed;
	}

	uint __Next()
	{
		m_state ^= m_state << 13;
		m_state ^= m_state >> 17;
		m_state ^= m_state << 5;
		return m_state;
	}

	// In [0, 1).
	public float value
	{
		get { return (__Next() >> 8) / 16777216f; }
	}

	// In [min, max).
	public float Range(float min, float max)
	{
		return min + (max - min) * value;
	}
}
