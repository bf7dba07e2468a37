/*
 * Names the value kinds a BOM property takes: string, double or boolean.
 */
using System;

namespace SelsaRix.Updater
{
    public enum EBOMPropertyType
    {
        String,
        Double,
        Boolean
    }
}
