/*
 * Wraps a string-to-int dictionary as a tally. SetValue overwrites, AddValue adds to the stored
 * value or inserts it, and valueOf reads an absent key as 0. getKeys returns a new list, so
 * callers can change values while walking it.
 */
using System.Collections.Generic;

namespace com.zennedex.empire.ai.edie {
public class ADictStringInt {
    private readonly Dictionary<string,int> dict_ = new Dictionary<string, int>();

    public bool ContainsKey(string k) {
        return dict_.ContainsKey(k);
    }
    public void SetValue(string k,int v) {
        if(!dict_.ContainsKey(k)) dict_.Add(k,v);
        else {
            dict_[k] = v;
        }
    }
    public void AddValue(string k,int v) {
        if(!dict_.ContainsKey(k)) dict_.Add(k,v);
        else {
            dict_[k] = v + dict_[k];
        }
    }
    /// <summary>
    /// Adding 3 and then 4 to a new key makes this return 7.
    /// </summary>
    public int valueOf(string k) {
        if(!dict_.ContainsKey(k)) return 0;
        else return dict_[k];
    }
    
    
    public List<string> getKeys() {
        List<string> keys = new List<string>();
        foreach (string k in dict_.Keys) keys.Add(k);
        return keys;
    }
    
    public int Count() {
        return dict_.Count;
    }
}
}
