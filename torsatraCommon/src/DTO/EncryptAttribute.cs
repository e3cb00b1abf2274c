/*
 * Defines an attribute that carries one settable integer, RSAType, which starts at zero.
 */
using System;

namespace torsatra.Common.DTO
{
    public class EncryptAttribute : Attribute
    {
        private int _rsaType; 

        public EncryptAttribute()
        {
            
        }

        public int RSAType { get { return _rsaType; }set { _rsaType = value; } }
    }
}
