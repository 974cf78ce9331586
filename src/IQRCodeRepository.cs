/*
 * Declares the data access for QR codes, every call scoped by an application id: paged listing,
 * lookups by id, code, lot or reference ids, a batch save for an actor, and deletes.
 */
using GALREVAN.Framework.Common;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;

namespace GALREVAN.QRService.Business
{
    public interface IQRCodeRepository
    {
        Task<Pagination<QREntity>> GetAllAsync(Guid applicationId, QRCodeQueryModel q);
        Task<QREntity> FindAsync(Guid applicationId, Guid id);
        Task<QREntity> FindByCodeAsync(Guid applicationId, string code);
        Task<IEnumerable<QREntity>> FindByCodeAsync(Guid applicationId, IEnumerable<string> codes);
        Task<IEnumerable<QREntity>> FindByIdsAsync(Guid applicationId, IEnumerable<Guid> ids);
        Task<QREntity> FindByLotIdAsync(Guid applicationId, Guid id);
        Task<IEnumerable<QREntity>> SaveAsync(Guid applicationId, IEnumerable<QREntity> qrcodeValues, Guid actorId);
        Task<QREntity> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<Guid>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> ids);
        /// <summary>
        /// The tests expect the code whose metadata holds all three ids, and null when any one of
        /// them differs.
        /// </summary>
        Task<QREntity> FindQRcodeAsync(Guid applicationId, Guid referenceId, Guid productTpmId, Guid attributeId);
    }
}
