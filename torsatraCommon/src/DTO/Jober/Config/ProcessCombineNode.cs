/*
 * Declares an empty serializable class with no members or behaviour.
 */
using System;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class ProcessCombineNode
    {
    }
}
