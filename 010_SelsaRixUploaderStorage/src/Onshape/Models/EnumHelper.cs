/*
 * Maps EVersionType to a one-letter code: Version gives "v", Microversion gives "m", and every
 * other value gives "w".
 */
using System;

namespace SelsaRix.UploaderStorage.Onshape.Models
{
    public static class EnumHelper
    {
        public static string GetID(this EVersionType wvm)
        {
            switch (wvm)
            {
                case EVersionType.Version: return "v";
                case EVersionType.Microversion: return "m";
                default: return "w";
            }
        }
    }
}
