/*
 * Enumerates three kinds of change: insert, delete and move.
 */
using System;

namespace MibeTo
{
    public enum Action
    {
        Insert,
        Delete,
        Move
    };
}
