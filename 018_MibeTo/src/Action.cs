using System;
using ProVal;

namespace MibeTo
{
    public enum Action
    {
        Insert,
        Delete,
        Move
    };
}
