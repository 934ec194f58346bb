/*
 * Picks the media backend anew on each read of MediaStorage: AzureBlobStorage when the storage
 * type is exactly "azure", otherwise a new LocalFileStorage.
 */
namespace Valvavel.Server.MediaStorage
{
    using Valvavel.Server.Configuration;
    using AldeVel.Services;

    public class MediaStorageFactory
    {
        public static ICoreMediaStorage MediaStorage
		{
			get
			{
                if(ServerConfiguration.Instance.StorageSettings.MediaStorageType == "azure")
                {
					return new AzureBlobStorage();
				}
                else
                {
                    return new LocalFileStorage();
                }
			}
		}
	}
}
