/*
 * Lists every kind of backup storage destination. Each member has a short value, a serialized name
 * from StorageTypeEnumDefs, and a Display attribute whose Name and ShortName are keys into the
 * EnumStrings resources. Display Order sets the listing order separately from the numeric value,
 * so values can be sparse without changing how members sort.
 */
using Tortevik.SqlBak3.Common.Resource;
using System.ComponentModel.DataAnnotations;

namespace Tortevik.SqlBak3.Common.Storage
{
    /// <summary>
    /// The EnumName text comes from StorageTypeEnumDefs.EnumName, so the attribute and the constant
    /// stay identical.
    /// </summary>
    [Tortevik.Utils.EnumName(StorageTypeEnumDefs.EnumName)]
    public enum StorageTypeEnum : short
    {
        /// <summary>
        /// Unknown is 0, which is also the value of an uninitialized StorageTypeEnum, and Order 0
        /// sorts it first.
        /// </summary>
        [Display(Order = 0, ResourceType = typeof(EnumStrings), Name = "StorageType_Unknown_Name", ShortName = "StorageType_Unknown_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.Unknown_EnumMember)]
        Unknown = 0,

        /// <summary>
        /// DisplayAttribute.GetName and GetShortName resolve these keys through the EnumStrings
        /// resource type, so each key must exist there or the lookup fails.
        /// </summary>
        [Display(Order = 1, ResourceType = typeof(EnumStrings), Name = "StorageType_Folder_Name", ShortName = "StorageType_Folder_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.Folder_EnumMember)]
        Folder = 1,

        [Display(Order = 2, ResourceType = typeof(EnumStrings), Name = "StorageType_FTP_Name", ShortName = "StorageType_FTP_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.Ftp_EnumMember)]
        Ftp = 2,

        /// <summary>
        /// Sftp has value 21 but Order 3. Sorting by Order places it right after Ftp (Order 2) and
        /// before AmazonS3 (Order 4), while sorting by numeric value would put it last.
        /// </summary>
        [Display(Order = 3, ResourceType = typeof(EnumStrings), Name = "StorageType_SFTP_Name", ShortName = "StorageType_SFTP_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.Sftp_EnumMember)]
        Sftp = 21,

        /// <summary>
        /// From here on, Order is one more than the value, running from AmazonS3 (value 3, Order 4)
        /// to YandexDisk (value 11, Order 12).
        /// </summary>
        [Display(Order = 4, ResourceType = typeof(EnumStrings), Name = "StorageType_AmazonS3_Name", ShortName = "StorageType_AmazonS3_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.AmazonS3_EnumMember)]
        AmazonS3 = 3,

        [Display(Order = 5, ResourceType = typeof(EnumStrings), Name = "StorageType_Dropbox_Name", ShortName = "StorageType_Dropbox_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.Dropbox_EnumMember)]
        Dropbox = 4,

        [Display(Order = 6, ResourceType = typeof(EnumStrings), Name = "StorageType_GoogleDrive_Name", ShortName = "StorageType_GoogleDrive_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.GoogleDrive_EnumMember)]
        GoogleDrive = 5,

        [Display(Order = 7, ResourceType = typeof(EnumStrings), Name = "StorageType_OneDrivePersonal_Name", ShortName = "StorageType_OneDrivePersonal_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.OneDrivePersonal_EnumMember)]
        OneDrivePersonal = 6,

        [Display(Order = 8, ResourceType = typeof(EnumStrings), Name = "StorageType_Box_Name", ShortName = "StorageType_Box_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.Box_EnumMember)]
        Box = 7,

        [Display(Order = 9, ResourceType = typeof(EnumStrings), Name = "StorageType_AzureBlob_Name", ShortName = "StorageType_AzureBlob_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.AzureBlob_EnumMember)]
        AzureBlob = 8,

        [Display(Order = 10, ResourceType = typeof(EnumStrings), Name = "StorageType_OneDriveBusiness_Name", ShortName = "StorageType_OneDriveBusiness_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.OneDriveBusiness_EnumMember)]
        OneDriveBusiness = 9,

        [Display(Order = 11, ResourceType = typeof(EnumStrings), Name = "StorageType_BackblazeB2_Name", ShortName = "StorageType_BackblazeB2_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.BackblazeB2_EnumMember)]
        BackblazeB2 = 10,

        [Display(Order = 12, ResourceType = typeof(EnumStrings), Name = "StorageType_YandexDisk_Name", ShortName = "StorageType_YandexDisk_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.YandexDisk_EnumMember)]
        YandexDisk = 11,

        /// <summary>
        /// S3Compatible has value 13 and Order 13. No member has value 12 or any value from 14 to
        /// 20.
        /// </summary>
        [Display(Order = 13, ResourceType = typeof(EnumStrings), Name = "StorageType_S3Compatible_Name", ShortName = "StorageType_S3Compatible_ShortName"), System.Runtime.Serialization.EnumMember(Value = StorageTypeEnumDefs.S3Compatible_EnumMember)]
        S3Compatible = 13
    }

    /// <summary>
    /// Serialized names for StorageTypeEnum, declared in a different order from the enum members.
    /// Each constant is tied to its member only through the EnumMember attribute, so the order here
    /// has no effect.
    /// </summary>
    public static class StorageTypeEnumDefs
    {
        public const string EnumName = "STRT";

        public const string Unknown_EnumMember = "unknown";

        public const string Folder_EnumMember = "folder";

        public const string Ftp_EnumMember = "ftp";

        public const string Sftp_EnumMember = "sftp";

        public const string AmazonS3_EnumMember = "amazon_s3";

        public const string Dropbox_EnumMember = "dropbox";

        public const string GoogleDrive_EnumMember = "google_drive";

        public const string AzureBlob_EnumMember = "azure_blob";

        public const string BackblazeB2_EnumMember = "backblaze_b2";

        public const string YandexDisk_EnumMember = "yandex_disk";

        public const string Box_EnumMember = "box";

        public const string OneDrivePersonal_EnumMember = "onedrive_personal";

        /// <summary>
        /// This exact string is the serialized name of OneDriveBusiness, and editing it changes the
        /// name that member's attribute exposes.
        /// </summary>
        public const string OneDriveBusiness_EnumMember = "onedrive_biseness";

        public const string S3Compatible_EnumMember = "s3_compatible";
    }
}
