/*
 * Averages the last size values in a ring buffer. Unwritten slots stay 0, so the sum over the
 * filled count is exact: 2 and 4 in a buffer of size 3 give 3.
 */
using UnityEngine;
using System.Linq;

public class MovingAverage
{
	float[] queue;
	int headIndex = 0;
	int valueCount = 0;

	public MovingAverage(int size)
	{
		queue = new float[size];
	}

	public void AddValue(float value)
	{
		queue[headIndex] = value;
		headIndex = (headIndex + 1) % queue.Length ;
		valueCount = Mathf.Min(valueCount + 1, queue.Length);
	}

	public float GetAverage()
	{
		return queue.Sum() / Mathf.Max(1, valueCount);
	}
}
