/*
 * Defines the kinds of temporary object and the type-plus-path pair that identifies one;
 * EnumMember gives each kind a short text name.
 */
using System.Runtime.Serialization;
using Tortevik.Utils;

namespace Tortevik.TemporaryObjects
{

    [EnumName("TOT")]
    public enum TemporaryObjectTypeEnum : short
    {
        [EnumMember(Value = "file")] File = 0,
        [EnumMember(Value = "dir")] Directory = 1,
        [EnumMember(Value = "bak_file")] BackupFile = 2
    }

    public interface ITemporaryObject
    {
        TemporaryObjectTypeEnum TemporaryObjectType { get; }
        string Path { get; }
    }
}
