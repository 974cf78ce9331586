/*
 * Manages one application's QR code records. Lookups and deletes pass straight to the repository.
 * Saving can also render each record's content as a PNG, upload it through the file management
 * client, and write the returned URL back with a second repository save. Linking related objects
 * loads records by code or id, replaces their related objects, marks them active and saves them.
 * UpdateOldQr reads all of an application's records, clears their image URLs, rebuilds their
 * content from their ids and sends them back through the saving path, so new images are produced.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.QRService.DB;
using GALREVAN.FileManagementService.Client.Models;
using System;
using GALREVAN.FileManagementService.Models;

namespace GALREVAN.QRService.Business
{
    public class QRCodeService : IQRCodeService
    {
        private const string CachePrefix = "qrcode-";
        private readonly IQRCodeRepository _qrCodeRepository;
        private readonly GALREVAN.Framework.QRCoder.IQRCodeGeneratorService _qrCodeGeneratorService;
        private readonly GALREVAN.FileManagementService.Client.IFileManagementClient _fileManagementClient;
        private readonly ILogger<QRCodeService> _logger;
        /// <summary>
        /// Used only by UpdateOldQr, which queries the context directly instead of going through
        /// the repository.
        /// </summary>
        private readonly QRServiceDbContext _dataContext;

        public QRCodeService(IQRCodeRepository qrCodeRepository,
                             GALREVAN.Framework.QRCoder.IQRCodeGeneratorService qrCodeGeneratorService,
                             GALREVAN.FileManagementService.Client.IFileManagementClient fileManagementClient,
                             QRServiceDbContext dataContext,
                             ILogger<QRCodeService> logger)
        {
            _qrCodeRepository = qrCodeRepository;
            _qrCodeGeneratorService = qrCodeGeneratorService;
            _fileManagementClient = fileManagementClient;
            _logger = logger;
            _dataContext = dataContext;
        }
        public virtual async Task<Pagination<QREntity>> GetAllAsync(System.Guid applicationId, QRCodeQueryModel q)
        {
            return await _qrCodeRepository.GetAllAsync(applicationId, q);
        }

        public virtual async Task<QREntity> FindAsync(System.Guid applicationId, System.Guid id)
        {
            return await _qrCodeRepository.FindAsync(applicationId, id);
        }
        public virtual async Task<QREntity> FindByCodeAsync(System.Guid applicationId, string code)
        {
            return await _qrCodeRepository.FindByCodeAsync(applicationId, code);
        }
        public virtual async Task<IEnumerable<QREntity>> FindByCodeAsync(System.Guid applicationId, IEnumerable<string> codes)
        {
            return await _qrCodeRepository.FindByCodeAsync(applicationId, codes);
        }
        public virtual async Task<IEnumerable<QREntity>> FindByIdsAsync(System.Guid applicationId, IEnumerable<System.Guid> ids)
        {
            return await _qrCodeRepository.FindByIdsAsync(applicationId, ids);
        }

        /// <summary>
        /// Wraps the single record in an array and takes the first saved result, so the caller gets
        /// null if the repository returns no rows.
        /// </summary>
        public virtual async Task<QREntity> SaveAsync(System.Guid applicationId, QREntity qrcode, System.Guid actorId, bool isHasDefaultIcon)
        {
            return (await SaveAsync(applicationId, new QREntity[] { qrcode }, actorId, isHasDefaultIcon)).FirstOrDefault();
        }
        public virtual async Task<QREntity> SaveAsync(System.Guid applicationId, QREntity qrcode, bool prepareQRCode, System.Guid actorId, bool isHasDefaultIcon)
        {
            return (await SaveAsync(applicationId, new QREntity[] { qrcode }, prepareQRCode, actorId, isHasDefaultIcon)).FirstOrDefault();
        }
        public virtual async Task<IEnumerable<QREntity>> SaveAsync(System.Guid applicationId, IEnumerable<QREntity> qrcodeValues, System.Guid actorId, bool isHasDefaultIcon)
        {
            return await SaveAsync(applicationId, qrcodeValues, true, actorId, isHasDefaultIcon);
        }
        /// <summary>
        /// The whole batch is saved before any image work. If one upload fails, the exception ends
        /// the loop after the rows are already stored, and the records after it are not prepared.
        /// </summary>
        public virtual async Task<IEnumerable<QREntity>> SaveAsync(System.Guid applicationId, IEnumerable<QREntity> qrcodeValues, bool prepareQRCode, System.Guid actorId, bool isHasDefaultIcon)
        {
            IEnumerable<QREntity> res = await _qrCodeRepository.SaveAsync(applicationId, qrcodeValues, actorId);
            foreach (var qr in res)
            {
                // When prepareQRCode is false, the loop does nothing and the repository result is
                // returned as it is.
                if (prepareQRCode)
                {
                    await PrepareQRCodeValue(applicationId, qr, actorId, isHasDefaultIcon);
                }
            }
            return res;
        }

        public virtual async Task<QREntity> DeleteAsync(System.Guid applicationId, System.Guid id)
        {
            return await _qrCodeRepository.DeleteAsync(applicationId, id);
        }
        public virtual async Task<IEnumerable<System.Guid>> DeleteManyAsync(System.Guid applicationId, IEnumerable<System.Guid> ids)
        {
            return await _qrCodeRepository.DeleteManyAsync(applicationId, ids);
        }
        public virtual async Task<IEnumerable<QREntity>> RelateObjectToQrCode(System.Guid applicationId, IEnumerable<string> codes, List<RelatedObj> relatedObjs, System.Guid actorId)
        {
            IEnumerable<QREntity> r = await FindByCodeAsync(applicationId, codes);
            return await RelateObjectToQrCode(applicationId, r, relatedObjs, actorId);
        }
        public virtual async Task<IEnumerable<QREntity>> RelateObjectToQrCode(System.Guid applicationId, IEnumerable<System.Guid> ids, List<RelatedObj> relatedObjs, System.Guid actorId)
        {
            var r = await FindByIdsAsync(applicationId, ids);
            return await RelateObjectToQrCode(applicationId, r, relatedObjs, actorId);
        }
        /// <summary>
        /// Every record gets the same list instance and is set active. The records are changed in
        /// place, so callers holding them see the changes before the single repository save runs.
        /// </summary>
        public virtual async Task<IEnumerable<QREntity>> RelateObjectToQrCode(System.Guid applicationId, IEnumerable<QREntity> qrcodeValues, List<RelatedObj> relatedObjs, System.Guid actorId)
        {
            foreach (var qr in qrcodeValues)
            {
                qr.RelatedObjs = relatedObjs;
                qr.IsActive = true;
            }
            return await _qrCodeRepository.SaveAsync(applicationId, qrcodeValues, actorId);
        }

        /// <summary>
        /// Only records whose ImageUrl is null, empty or whitespace are rendered. A record that
        /// already has an image is left unchanged, which is why UpdateOldQr clears ImageUrl first.
        /// </summary>
        protected virtual async Task PrepareQRCodeValue(System.Guid applicationId, QREntity qr, System.Guid actorId, bool isHasDefaultIcon)
        {
            if (string.IsNullOrWhiteSpace(qr.ImageUrl))
            {
                var imgData = _qrCodeGeneratorService.GenerateUrl(qr.Content, isHasDefaultIcon);
                // Uses Name when it is present, otherwise the id without hyphens. For example,
                // 3f2504e0-4f89-11d3-9a0c-0305e82c3301 becomes 3f2504e04f8911d39a0c0305e82c3301,
                // and ".png" is appended below.
                var fileName = !string.IsNullOrWhiteSpace(qr.Name) ? qr.Name : qr.Id.ToString().Replace("-", "");
                UploadImageFileSimpleRequestModel m
                    = new UploadImageFileSimpleRequestModel { FileContent = imgData, FileName = fileName + ".png" };

                try
                {
                    FileResponseModel fileResponse = await _fileManagementClient.UploadImage(applicationId, m);

                    qr.ImageUrl = fileResponse.FileUrl;
                    // This second save stores the record with its new URL, so each prepared record
                    // is written twice overall.
                    await _qrCodeRepository.SaveAsync(applicationId, new QREntity[] { qr }, actorId);
                }
                catch (Exception ex)
                {
                    // A failure in the upload or in the save is logged by its message and rethrown
                    // as an ArgumentException that carries only that message. The original
                    // exception type and stack trace do not reach the caller.
                    _logger.LogError(ex.Message);
                    throw new System.ArgumentException(ex.Message);
                }
            }
        }

        public virtual async Task<QREntity> FindByLotIdAsync(Guid applicationId, Guid id)
        {
            return await _qrCodeRepository.FindByLotIdAsync(applicationId, id);
        }

        public virtual async Task<QREntity> FindQrcodeAsync(Guid applicationId, Guid referenceId, Guid productTpmId, Guid attributeId)
        {
            return await _qrCodeRepository.FindQRcodeAsync(applicationId, referenceId, productTpmId, attributeId);
        }
        public virtual async Task<bool> UpdateOldQr(Guid applicationId, Guid actorId, bool isHasDefaultIcon)
        {
            // AsNoTracking loads detached copies, so the edits below reach the database only
            // through the repository save called by SaveAsync.
            var dbAll = await _dataContext.QREntities
                                   .Where(x => x.ApplicationId == applicationId).AsNoTracking().ToListAsync();

            // With no records, the guard skips the edits, but SaveAsync below still runs with an
            // empty list.
            if (dbAll.Any())
            {
                dbAll.ForEach(item =>
                {
                    item.ImageUrl = null;
                    // Content is replaced by a fixed viewer address that carries the record's id
                    // as qrId, so the regenerated image encodes that id.
                    item.Content = "https://qr.example/viewqr/article?qrId=" + item.Id.ToString() + "&m=detail";

                });
            }

            // Passing true here, together with the cleared ImageUrl, makes every record of the
            // application be rendered and uploaded again.
            await SaveAsync(applicationId, dbAll, true, actorId, isHasDefaultIcon);

            // Returns true whenever no exception is thrown. Any failure comes out as an exception
            // instead of false.
            return true;
        }
    }
}
