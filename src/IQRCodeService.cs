/*
 * Declares the business operations on QR codes, each scoped by an application id. The example
 * builds the implementation from the code repository, the QR image generator, the file client, the
 * context and a logger, and saving through it returns codes with their ImageUrl set. Besides
 * lookups and deletes, it relates codes to other services' objects and rebuilds existing codes.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;

namespace GALREVAN.QRService.Business
{
    public interface IQRCodeService
    {
        Task<Pagination<QREntity>> GetAllAsync(Guid applicationId, QRCodeQueryModel q);
        Task<QREntity> FindAsync(Guid applicationId, Guid id);
        Task<QREntity> FindByCodeAsync(Guid applicationId, string code);
        Task<IEnumerable<QREntity>> FindByCodeAsync(Guid applicationId, IEnumerable<string> codes);
        Task<IEnumerable<QREntity>> FindByIdsAsync(Guid applicationId, IEnumerable<Guid> ids);
        /// <summary>
        /// The four SaveAsync overloads take a single code or a batch. Two of them also take
        /// prepareQRCode, and isHasDefaultIcon is the flag that the example passes as true.
        /// </summary>
        Task<QREntity> SaveAsync(Guid applicationId, QREntity qrcode, Guid actorId, bool isHasDefaultIcon);
        Task<QREntity> SaveAsync(Guid applicationId, QREntity qrcode, bool prepareQRCode, Guid actorId, bool isHasDefaultIcon);
        Task<IEnumerable<QREntity>> SaveAsync(Guid applicationId, IEnumerable<QREntity> qrcodeValues, Guid actorId, bool isHasDefaultIcon);
        Task<IEnumerable<QREntity>> SaveAsync(Guid applicationId, IEnumerable<QREntity> qrcodeValues, bool prepareQRCode, Guid actorId, bool isHasDefaultIcon);
        Task<QREntity> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<Guid>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> ids);
        /// <summary>
        /// These overloads select the codes by their Code, by their ids or as the given entities,
        /// then relate each one to relatedObjs.
        /// </summary>
        Task<IEnumerable<QREntity>> RelateObjectToQrCode(Guid applicationId, IEnumerable<string> codes, List<RelatedObj> relatedObjs, Guid actorId);
        Task<IEnumerable<QREntity>> RelateObjectToQrCode(Guid applicationId, IEnumerable<Guid> ids, List<RelatedObj> relatedObjs, Guid actorId);
        Task<IEnumerable<QREntity>> RelateObjectToQrCode(Guid applicationId, IEnumerable<QREntity> qrcodeValues, List<RelatedObj> relatedObjs, Guid actorId);
        Task<QREntity> FindByLotIdAsync(Guid applicationId, Guid id);
        Task<QREntity> FindQrcodeAsync(Guid applicationId, Guid referenceId, Guid productTpmId, Guid attributeId);
        /// <summary>
        /// The example calls this with the same icon flag it saved with, then lists every code of
        /// the application.
        /// </summary>
        Task<bool> UpdateOldQr(Guid applicationId, Guid actorId, bool isHasDefaultIcon);
    }
}
