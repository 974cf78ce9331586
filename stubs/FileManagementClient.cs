// Stand-in for the client of the maker's file management server, which can't be had here: it
// stores each uploaded file on this machine, under the folder its constructor takes, one folder
// per application, and answers with the stored file's address.
using GALREVAN.FileManagementService.Client.Models;
using GALREVAN.FileManagementService.Models;

namespace GALREVAN.FileManagementService.Client.Models
{
    public class UploadImageFileSimpleRequestModel
    {
        public byte[] FileContent { get; set; }
        public string FileName { get; set; }
    }
}

namespace GALREVAN.FileManagementService.Models
{
    public class FileResponseModel
    {
        public string FileUrl { get; set; }
    }
}

namespace GALREVAN.FileManagementService.Client
{
    public interface IFileManagementClient
    {
        Task<FileResponseModel> UploadImage(Guid applicationId, UploadImageFileSimpleRequestModel model);
    }

    public class FileManagementClient : IFileManagementClient
    {
        private readonly string _rootFolder;

        public FileManagementClient(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        public async Task<FileResponseModel> UploadImage(Guid applicationId, UploadImageFileSimpleRequestModel model)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_rootFolder, applicationId.ToString()));
            var path = Path.Combine(folder.FullName, model.FileName);
            await File.WriteAllBytesAsync(path, model.FileContent);
            return new FileResponseModel { FileUrl = new Uri(path).AbsoluteUri };
        }
    }
}
