/*
 * Gives each object type a cleanup sort key: File 0, Directory 10, and any other type, including
 * BackupFile, 100, so files go first.
 */
namespace Tortevik.TemporaryObjects
{
    public static class TemporaryObjectTypeEnumExtension
    {
        public static int GetProcessingOrder(this TemporaryObjectTypeEnum temporaryObjectType)
        {
            return
                temporaryObjectType switch
                {
                    TemporaryObjectTypeEnum.File => 0,
                    TemporaryObjectTypeEnum.Directory => 10,
                    _ => 100,
                };
        }
    }
}
