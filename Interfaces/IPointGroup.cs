/*
 * An ordered, named point group with a key; unlike IMultiplierGroup, its multi-select flag is
 * read-only.
 */
using System;

namespace Interfaces
{
    public interface IPointGroup
    {
        Guid pgID { get; }
        int pgOrder { get; }
        bool pgMultiSelect { get; }
        string Key { get; }
        string pgName { get; }
    }
}
