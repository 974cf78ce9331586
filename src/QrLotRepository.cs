/*
 * Saves, lists, finds and deletes QR lot records through the EF Core context, with every query
 * filtered by an application id so each call works only on that application's rows. SaveAsync
 * chooses between insert and update by looking the lot up with FindAsync, and each write method
 * commits at once with SaveChangesAsync. GetAllAsync builds a filtered query step by step and
 * hands it to GetPagedAsync for sorting and paging.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.QRService.DB;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;

namespace GALREVAN.QRService.Business;
public class QrLotRepository : IQrLotRepository
{
    private readonly QRServiceDbContext _dataContext;

    public QrLotRepository(QRServiceDbContext dataContext)
    {
        _dataContext = dataContext;
    }

    /// <summary>
    /// An empty Id gets a new Guid and is inserted. A given Id that is not found under this
    /// application is also inserted, keeping the caller's Id. A found lot gets the listed fields
    /// copied onto the tracked row, while its CreatedOnDate and ApplicationId stay as stored.
    /// </summary>
    public virtual async Task<QrLotEntity> SaveAsync(Guid applicationId, QrLotEntity qrlot, GALREVAN.Framework.Business.RequestUser actor)
    {
        QrLotEntity exist = null;
        if (qrlot.Id.Equals(Guid.Empty))
        {
            qrlot.Id = Guid.NewGuid();
        }
        else
        {
            exist = await FindAsync(applicationId, qrlot.Id);
        }

        if (exist is null)
        {
            exist = qrlot;
            exist.CreatedOnDate = DateTime.Now;
            exist.ApplicationId = applicationId;
            exist.LastModifiedOnDate = DateTime.Now;
            exist.LastModifiedByUserId = actor.UserId;
            await _dataContext.QrLotEntities.AddAsync(exist);
            await _dataContext.SaveChangesAsync();
        }
        else
        {
            exist.Type = qrlot.Type;
            exist.Code = qrlot.Code;
            exist.Name = qrlot.Name;
            exist.NumberOfStamp = qrlot.NumberOfStamp;
            exist.SerialBegin = qrlot.SerialBegin;
            exist.EnterpriseId = qrlot.EnterpriseId;
            exist.IsPublish = qrlot.IsPublish;
            exist.Description = qrlot.Description;
            exist.MetadataContentObjs = qrlot.MetadataContentObjs;
            exist.MetaContentType = qrlot.MetaContentType;
            exist.IsActive = qrlot.IsActive;
            exist.LastModifiedOnDate = DateTime.Now;
            exist.LastModifiedByUserId = actor.UserId;
            _dataContext.QrLotEntities.Update(exist);
            await _dataContext.SaveChangesAsync();
        }

        return exist;
    }

    public virtual async Task<Pagination<QrLotEntity>> GetAllAsync(Guid applicationId, QrLotQueryModel q)
    {
        // Missing paging values default to page 1 of 20 rows and are written back into q, so the
        // caller sees the values that were used.
        q.PageSize = q.PageSize ?? 20;
        q.CurrentPage = q.CurrentPage ?? 1;

        var query = _dataContext.QrLotEntities.Where(x => x.ApplicationId == applicationId);

        if (q.IsPublish != null)
        {
            query = query.Where(w => w.IsPublish == q.IsPublish.Value);
        }

        if (q.ListTextSearch != null && q.ListTextSearch.Any())
        {
            // Starting from a false predicate and OR-ing one clause per term means a row matches
            // if any term appears in its Name, Description or MetadataContent, ignoring case.
            var predicate = PredicateBuilder.False<QrLotEntity>();
            foreach (var ts in q.ListTextSearch)
            {
                predicate = predicate.Or(x => x.Name.ToLower().Contains(ts.ToLower()) || x.Description.ToLower().Contains(ts.ToLower()) || x.MetadataContent.ToLower().Contains(ts.ToLower()));
            }

            query = query.Where(predicate);
        }

        // This filter is ANDed with the term list above and checks only Name and Description.
        if (!String.IsNullOrEmpty(q.FullTextSearch))
            query = query.Where(x => x.Name.ToLower().Contains(q.FullTextSearch.ToLower()) || x.Description.ToLower().Contains(q.FullTextSearch.ToLower()));
        string sortExpression = string.Empty;
        // An empty sort or "-LastModifiedOnDate" orders by Name ascending and passes an empty sort
        // expression. Any other value goes to GetPagedAsync unchanged.
        if (String.IsNullOrWhiteSpace(q.Sort) || q.Sort.Equals("-LastModifiedOnDate"))
            query = query.OrderBy(x => x.Name);
        else
            sortExpression = q.Sort;
        return await query.GetPagedAsync(q.CurrentPage.Value, q.PageSize.Value, sortExpression);
    }

    public async Task<QrLotEntity> FindAsync(Guid applicationId, Guid id)
    {
        return await _dataContext.QrLotEntities.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
    }

    public virtual async Task<QrLotEntity> DeleteAsync(Guid applicationId, Guid id)
    {
        // A missing id, or an id owned by another application, throws ArgumentException with the
        // key "QrLotValueNotFound".
        var qrlot = await _dataContext.QrLotEntities.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id) ?? throw new ArgumentException("QrLotValueNotFound");
        _dataContext.QrLotEntities.Remove(qrlot);
        await _dataContext.SaveChangesAsync();
        return qrlot;
    }

    public virtual async Task<IEnumerable<Guid>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> ids)
    {
        // Ids with no matching row are skipped, so the returned ids are only the ones actually
        // removed.
        var qrLotVals = await _dataContext.QrLotEntities.Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id)).AsNoTracking().ToListAsync();
        if (qrLotVals is null)
        {
            throw new ArgumentException("QrLotValueNotFound");
        }
        _dataContext.QrLotEntities.RemoveRange(qrLotVals);
        await _dataContext.SaveChangesAsync();
        return qrLotVals.Select(x => x.Id);
    }
}
