/*
 * Maps each key to one or more distinct values. The first value for a key sits in valuesByKey, and
 * later values go, in insertion order, into that key's list in moreValueListsByKey. Lookups read
 * the first slot before the list. Removing the first value promotes the head of the list, so the
 * first slot stays filled while the key still has values.
 */
using System.Collections.Generic;

namespace Union.Common
{

  internal class MultiDictionary<T, S>
  {

    public Dictionary<T, S> valuesByKey = new Dictionary<T, S>();
    public Dictionary<T, List<S>> moreValueListsByKey = new Dictionary<T, List<S>>();
    public int mCount = 0;

    /// <summary>
    /// Counts keys, not values: a key holding three values adds one.
    /// </summary>
    public int Count
    {
      get
      {
        return valuesByKey.Count;
      }
    }

    public Dictionary<T, S>.KeyCollection Keys
    {
      get
      {
        return valuesByKey.Keys;
      }
    }

    /// <summary>
    /// Collects every first-slot value before any extra value, so one key's values are not kept
    /// together; with a→1,2 and b→3, both 1 and 3 come before 2.
    /// </summary>
    public S[] Values
    {
      get
      {
        List<S> valueList = new List<S>();

        foreach (S value in valuesByKey.Values)
        {
          valueList.Add(value);
        }

        foreach (List<S> moreValues in moreValueListsByKey.Values)
        {

          foreach (S value in moreValues)
          {
            valueList.Add(value);
          }

        }

        return valueList.ToArray();
      }
    }

    public S this[T key]
    {
      get
      {
        return GetValue(key);
      }
      // Assigning adds another value instead of replacing the existing ones.
      set
      {
        Add(key, value);
      }
    }

    public S GetValue(T key)
    {
      S value;

      if (TryGetValue(key, out value))
      {
        return value;
      }

      return default(S);
    }

    /// <summary>
    /// Gives the first stored value; the list is consulted only when the first slot lacks the key.
    /// </summary>
    public bool TryGetValue(T key, out S value)
    {
      value = default(S);

      if (valuesByKey.TryGetValue(key, out value))
      {
        return true;
      }

      List<S> valueList;

      if (moreValueListsByKey.TryGetValue(key, out valueList))
      {

        if (valueList.Count > 0)
        {
          value = valueList[0];
          return true;
        }

      }

      return false;
    }

    public S[] GetValues(T key)
    {
      S[] values;

      if (TryGetValue(key, out values))
      {
        return values;
      }

      return new S[0];
    }

    /// <summary>
    /// Fails whenever the first slot lacks the key, even if a list exists for it; otherwise the
    /// first value leads the array, followed by the list in order.
    /// </summary>
    public bool TryGetValue(T key, out S[] values)
    {
      S value;

      if (!valuesByKey.TryGetValue(key, out value))
      {
        values = new S[0];
        return false;
      }

      List<S> valueList;

      if (!moreValueListsByKey.TryGetValue(key, out valueList))
      {
        values = new S[1];
        values[0] = value;
        return true;
      }

      values = new S[1 + valueList.Count];
      values[0] = value;
      for (int i = 0; i < valueList.Count; i++)
      {
        values[i + 1] = valueList[i];
      }

      return true;
    }

    public void Add(T key, S value)
    {

      // A default value (null, or 0 for numbers) is ignored, so it is never stored.
      if (System.Object.Equals(value, default(S)))
      {
        return;
      }

      S existingValue;

      if (!valuesByKey.TryGetValue(key, out existingValue))
      {
        valuesByKey[key] = value;
        return;
      }

      // A value the key already holds, in either place, is not added a second time.
      if (System.Object.Equals(existingValue, value))
      {
        return;
      }

      List<S> moreValues = null;

      if (!moreValueListsByKey.TryGetValue(key, out moreValues))
      {
        moreValues = new List<S>();
        moreValueListsByKey[key] = moreValues;
      }
      else if (moreValues.Contains(value))
      {
        return;
      }

      moreValues.Add(value);
    }

    public void Clear()
    {
      valuesByKey.Clear();
      moreValueListsByKey.Clear();
    }

    public bool ContainsKey(T key)
    {

      if (valuesByKey.ContainsKey(key))
      {
        return true;
      }

      if (moreValueListsByKey.ContainsKey(key))
      {
        return true;
      }

      return false;
    }

    public bool ContainsValue(S value)
    {

      if (valuesByKey.ContainsValue(value))
      {
        return true;
      }

      foreach (var pair in moreValueListsByKey)
      {

        if (pair.Value.Contains(value))
        {
          return true;
        }

      }

      return false;
    }

    public bool Remove(T key)
    {

      // Dropping the key removes its first value and its list together.
      if (valuesByKey.Remove(key))
      {
        moreValueListsByKey.Remove(key);
        return true;
      }

      if (moreValueListsByKey.Remove(key))
      {
        return true;
      }

      return false;
    }

    public bool Remove(T key, S value)
    {
      List<S> moreValues;
      moreValueListsByKey.TryGetValue(key, out moreValues);
      S firstValue;

      // Removing the first value moves the list's head into its place: for a→1,2,3, Remove(a,1)
      // leaves 2 first and 3 in the list. With no list or an empty one, the key leaves both
      // dictionaries.
      if (valuesByKey.TryGetValue(key, out firstValue) && System.Object.Equals(firstValue, value))
      {

        for (; ; )
        {

          if (moreValues != null)
          {

            if (moreValues.Count > 0)
            {
              valuesByKey[key] = moreValues[0];
              moreValues.RemoveAt(0);
              break;
            }

          }

          valuesByKey.Remove(key);
          moreValueListsByKey.Remove(key);
          break;
        }

        return true;
      }

      // Otherwise only the extra list is searched; an emptied list stays in place, which
      // TryGetValue handles through its Count check.
      if (moreValues != null)
      {

        if (moreValues.Remove(value))
        {
          return true;
        }

      }

      return false;
    }

    public override bool Equals(object obj)
    {
      return base.Equals(obj);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode() + valuesByKey.GetHashCode() +
            moreValueListsByKey.GetHashCode();
    }

  }
}
