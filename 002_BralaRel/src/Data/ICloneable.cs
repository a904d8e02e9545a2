/*
 * Generic contract for returning a typed copy of the implementing object.
 */
using System;
namespace BralaRel.Data
{
    public interface ICloneable<T>
    {
        T Clone();
    }
}
