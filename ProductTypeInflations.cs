/*
 * Holds product-type inflation entries in a thread-safe collection and offers a lookup keyed by
 * the trimmed, lower-cased product type name. The lookup dictionary is built on first read and
 * dropped by InvalidateCache. InvalidateCache runs after each Add and Insert override and whenever
 * an entry's name changes, so the next read rebuilds the dictionary from the current contents.
 * CalculateEffectiveRates asks every entry's rates to compute their effective values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Reflection;
using DRABETRO.BL.Core;

public class ProductTypeInflations : ThreadSafeCollection<ProductTypeInflation>
{
    private Dictionary<string, ProductTypeInflation> _cache = null;
    private readonly object _cacheLock = new object();

    public ProductTypeInflations(ICalculator parent) : base(parent) { }
    public ProductTypeInflations(ICalculator parent, int myID) : base(parent, myID) { }
    public ProductTypeInflations(ICalculator parent, PropertyInfo parentProperty) : base(parent, parentProperty) { }
    public ProductTypeInflations(ICalculator parent, PropertyInfo parentProperty, int myID) : base(parent, parentProperty, myID) { }

    // Public accessor for dictionary, built lazily under a lock
    public Dictionary<string, ProductTypeInflation> DictionaryCache
    {
        get
        {
            lock (_cacheLock)
            {
                if (_cache == null)
                {
                    _cache = new Dictionary<string, ProductTypeInflation>();
                    foreach (var item in this)
                    {
                        // Names are normalised, so " Widget" and "widget" both give the key
                        // "widget". A null name is skipped, and when keys repeat, the first entry
                        // in collection order wins.
                        var key = item.ProductTypeName.GetValue()?.Trim().ToLower();
                        if (key != null && !_cache.ContainsKey(key))
                            _cache.Add(key, item);
                    }
                }
                // This returns the shared cached instance, not a copy, so repeated reads give the
                // same object until the cache is invalidated.
                return _cache;
            }
        }
    }

    // Call this method when you want to invalidate the cache
    public void InvalidateCache()
    {
        lock (_cacheLock)
        {
            _cache = null;
        }
    }

    public void CalculateEffectiveRates()
    {
        foreach (var item in this)
            item.Rates.CalculateEffectiveRates();
    }

    // Override standard methods to invalidate cache when collection changes
    public override void Add(ProductTypeInflation item)
    {
        base.Add(item);
        InvalidateCache();
    }

    public override void Add(ProductTypeInflation item, bool notify)
    {
        base.Add(item, notify);
        InvalidateCache();
    }

    public override void Insert(int index, ProductTypeInflation item)
    {
        base.Insert(index, item);
        InvalidateCache();
    }

    public override void Insert(int index, ProductTypeInflation item, bool notify)
    {
        base.Insert(index, item, notify);
        InvalidateCache();
    }
}

public class ProductTypeInflation : ProValLS.BusinessRules.cProValBase
{
    public ProductTypeInflation(ICalculator parent, int propID) : this(parent, null, propID) { }
    public ProductTypeInflation(ICalculator parent, PropertyInfo parentProperty, int propID)
        : base(parent, parentProperty, propID, null, null)
    {
        // The parent is cast to ProductTypeInflations, so an entry must be created with that
        // collection as its parent. Renaming the entry afterwards clears the cached lookup.
        this.ProductTypeName.Value.SetExtraWorkOnChange(((ProductTypeInflations)parent).InvalidateCache);
    }

    [PropID(6680)]
    public Answer<string> ProductTypeName { get; set; }
    [PropID(6682)]
    public ProValLS.BusinessRules.ToYearMargins Rates { get; set; }
    [PropID(6683)]
    public Bindable<Brush> Colour { get; set; }
}
