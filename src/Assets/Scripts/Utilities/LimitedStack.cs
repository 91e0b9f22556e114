/*
 * Keeps at most maxSize items, dropping the oldest when a push goes over the limit. Pop and Peek
 * both use the newest item.
 */
using System.Collections;
using System.Collections.Generic;

// Stack that does not allow infinite size.
public class LimitedStack<T> {
	int maxSize;
	List<T> items = new List<T>();
    public LimitedStack(int maxSize) {
		this.maxSize = maxSize;
	}

	public void Push(T item) {
		items.Add(item);
		// With maxSize 3, pushing a, b, c, d leaves b, c, d.
		if (items.Count > maxSize) {
			items.RemoveAt(0);
		}
	}

	public T Pop() {
		if (items.Count > 0) {
			T result = items[items.Count-1];
			items.RemoveAt(items.Count-1);
			return result;
		} else {
            // On an empty stack this logs an error and returns default(T) instead of throwing.
            UnityEngine.Debug.LogError("We shouldn't be doing this");
			return default(T);
		}
	}

	public T Peek() {
		if (items.Count > 0) {
			return items[items.Count-1];
		} else {
            UnityEngine.Debug.LogError("We shouldn't be doing this");
			return default(T);
		}
	}

	public int Count {
		get { return items.Count; }
		private set { }
	}
}
