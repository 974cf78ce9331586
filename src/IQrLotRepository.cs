/*
 * Declares storage for QR lots, keyed by application id: a save for an acting user, paged listing,
 * lookup by id and deletes of one lot or many.
 */
using GALREVAN.Framework.Common;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;

namespace GALREVAN.QRService.Business
{
    public interface IQrLotRepository
    {
        /// <summary>
        /// Takes the whole RequestUser, where the code repository takes only the actor's id.
        /// </summary>
        Task<QrLotEntity> SaveAsync(Guid applicationId, QrLotEntity qrlot, GALREVAN.Framework.Business.RequestUser actor);
        Task<Pagination<QrLotEntity>> GetAllAsync(Guid applicationId, QrLotQueryModel q);
        Task<QrLotEntity> FindAsync(Guid applicationId, Guid id);
        Task<QrLotEntity> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<Guid>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> ids);
    }
}
