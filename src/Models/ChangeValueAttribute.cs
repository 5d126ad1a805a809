/*
 * Declares an attribute type with no members or behavior of its own.
 */
using System;

namespace _VelbeVia.Models
{
    public class ChangeValueAttribute : Attribute
    {
    }
}
