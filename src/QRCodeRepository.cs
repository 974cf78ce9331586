/*
 * Stores and queries QR code records through an Entity Framework context, and every query filters
 * on the caller's application id. The listing method builds a filtered query step by step and
 * hands it to a paging extension. Single lookups wrap the id-list and code-list queries. Saving
 * inserts or updates a whole batch and commits once, while deletes commit straight away. All
 * methods share the one injected context, so entities loaded by the tracked lookups are the same
 * instances that saving later updates.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.QRService.DB;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.QRService.Business
{
    public class QRCodeRepository : IQRCodeRepository
    {
        const string CachePrefix = "qrcode-";

        readonly QRServiceDbContext _dataContext;

        public QRCodeRepository(QRServiceDbContext dataContext)
        {
            _dataContext = dataContext;
        }
        public virtual async Task<Pagination<QREntity>> GetAllAsync(Guid applicationId, QRCodeQueryModel q)
        {
            // These defaults write back into the caller's query model, which makes the later
            // `.Value` reads safe. With no paging given, the first page of 20 rows is returned.
            q.PageSize = q.PageSize ?? 20;
            q.CurrentPage = q.CurrentPage ?? 1;
            var query = _dataContext.QREntities.Where(x => x.ApplicationId == applicationId);

            //status
            if (q.IsActive != null)
            {
                query = query.Where(x => x.IsActive == q.IsActive.Value);
            }
            //filter code
            if (q.ListCodes.Any())
            {
                // This keeps only rows whose code is one of the listed values.
                query = query.Where(x => q.ListCodes.Contains(x.Code));
            }
            //advance-search
            if (q.ListTextSearch != null && q.ListTextSearch.Any())
            {
                // The predicate starts from false and each term is OR-ed in. A row matches if any
                // term appears, ignoring case, in any of the four text columns. For example, the
                // terms "red" and "blue" match a row whose Name holds "Red" or whose Description
                // holds "blue".
                var predicate_Condition = PredicateBuilder.False<QREntity>();
                foreach (var ts in q.ListTextSearch)
                {
                    predicate_Condition = predicate_Condition.Or(x => x.Name.ToLower().Contains(ts.ToLower())
                                                                || x.Description.ToLower().Contains(ts.ToLower())
                                                                || x.LabelsJson.ToLower().Contains(ts.ToLower())
                                                                || x.MetadataContent.ToLower().Contains(ts.ToLower()));
                }
                query = query.Where(predicate_Condition);
            }
            //advance-search
            if (q.RelatedObject != null && q.RelatedObject.Count > 0)
            {
                foreach (string ts in q.RelatedObject)
                {
                    // Each related-object value adds its own Where clause, so a row must contain
                    // every value. The value is lowercased but the stored JSON is not, so a match
                    // needs lowercase text in that column.
                    query = query.Where(x => x.RelatedObjsJson.Contains(ts.ToLower()));
                }
            }

            //Full text search
            if (!string.IsNullOrEmpty(q.FullTextSearch))
            {
                // This single term is searched over the same four columns and is AND-ed with all
                // filters above.
                query = query.Where(x => x.Name.ToLower().Contains(q.FullTextSearch.ToLower())
                                                    || x.Description.ToLower().Contains(q.FullTextSearch.ToLower())
                                                    || x.LabelsJson.ToLower().Contains(q.FullTextSearch.ToLower())
                                                    || x.MetadataContent.ToLower().Contains(q.FullTextSearch.ToLower()));
            }

            //order by
            string sortOrder = string.Empty;
            // A blank sort, or exactly "-LastModifiedOnDate", orders by Name and passes an empty
            // sort string to the pager. Any other value is passed through unchanged as the sort
            // string.
            if (string.IsNullOrWhiteSpace(q.Sort) || q.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Name);
            }
            else
            {
                sortOrder = q.Sort;
            }

            return await query.GetPagedAsync(q.CurrentPage.Value,
                                             q.PageSize.Value,
                                             sortOrder);
        }
        public virtual async Task<QREntity> FindAsync(Guid applicationId, Guid id)
        {
            // This reuses the id-list query with one id and returns null when there is no match in
            // this application.
            return (await FindByIdsAsync(applicationId, new Guid[] { id })).FirstOrDefault();
        }
        public virtual async Task<QREntity> FindByCodeAsync(Guid applicationId, string code)
        {
            return (await FindByCodeAsync(applicationId, new string[] { code })).FirstOrDefault();
        }
        public virtual async Task<IEnumerable<QREntity>> FindByCodeAsync(Guid applicationId, IEnumerable<string> codes)
        {
            return await _dataContext.QREntities.Where(x => x.ApplicationId == applicationId &&
                                                 codes.Contains(x.Code)).ToListAsync();
        }
        public virtual async Task<IEnumerable<QREntity>> FindByIdsAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            return await _dataContext.QREntities.Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id)).ToListAsync();
        }
        public virtual async Task<QREntity> FindByLotIdAsync(Guid applicationId, Guid id)
        {
            // This is an untracked substring search for the GUID's standard hyphenated lowercase
            // text inside MetadataContent. It returns the first hit, or null if there is none.
            return await _dataContext.QREntities.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.MetadataContent.Contains(id.ToString()));
        }

        /// <summary>
        /// This upserts each item and returns them in input order. Inserted items are the caller's
        /// own instances; updated items are the tracked copies loaded from the database.
        /// </summary>
        public virtual async Task<IEnumerable<QREntity>> SaveAsync(Guid applicationId, IEnumerable<QREntity> qrcodeValues, Guid actorId)
        {
            List<QREntity> retVal = new List<QREntity>();
            foreach (var qrcode in qrcodeValues)
            {
                QREntity exist = null;
                // An empty id means an insert: a new id is assigned and no lookup is done.
                if (qrcode.Id.Equals(Guid.Empty))
                {
                    qrcode.Id = Guid.NewGuid();
                }
                else
                {
                    // A non-empty id that is not found in this application falls through to the
                    // insert path and keeps the supplied id.
                    exist = await FindAsync(applicationId, qrcode.Id);
                }
                if (exist == null)
                {
                    exist = qrcode;
                    // Only inserts set CreatedOnDate and ApplicationId. Both values use local
                    // time.
                    exist.CreatedOnDate = System.DateTime.Now;
                    exist.ApplicationId = applicationId;
                    exist.LastModifiedOnDate = System.DateTime.Now;
                    exist.LastModifiedByUserId = actorId;

                    await _dataContext.QREntities.AddAsync(exist);
                }
                else
                {
                    // Updates copy the editable fields onto the loaded entity. CreatedOnDate and
                    // ApplicationId stay as they were stored.
                    exist.Type = qrcode.Type;
                    exist.Code = qrcode.Code;
                    exist.Name = qrcode.Name;
                    exist.Description = qrcode.Description;
                    exist.Content = qrcode.Content;
                    exist.Order = qrcode.Order;
                    exist.ImageUrl = qrcode.ImageUrl;
                    exist.MetadataContentObjs = qrcode.MetadataContentObjs;
                    exist.MetaContentType = qrcode.MetaContentType;
                    exist.LabelsObjs = qrcode.LabelsObjs;
                    exist.RelatedObjs = qrcode.RelatedObjs;
                    exist.IsActive = qrcode.IsActive;
                    exist.LastModifiedOnDate = System.DateTime.Now;
                    exist.LastModifiedByUserId = actorId;

                   _dataContext.QREntities.Update(exist);
                }
                retVal.Add(exist);
                exist = null;
            }
            // A single SaveChanges call writes the whole batch.
            await _dataContext.SaveChangesAsync();
            return retVal;
        }

        public virtual async Task<QREntity> DeleteAsync(Guid applicationId, Guid id)
        {
            // Tracking is needed here so that Remove can act on the loaded entity.
            var qrcode = await _dataContext.QREntities.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (qrcode == null)
            {
                // Missing ids, or ids that belong to another application, raise an error instead
                // of returning null.
                throw new ArgumentException("qrcodeValueNotFound");
            }
            _dataContext.QREntities.Remove(qrcode);
            await _dataContext.SaveChangesAsync();
            return qrcode;
        }
        public virtual async Task<IEnumerable<Guid>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            // Ids not found in this application are skipped. The returned ids are only those that
            // were actually removed.
            var qrcodeVals = await _dataContext.QREntities.Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id)).ToListAsync();
            if (qrcodeVals == null)
            {
                throw new ArgumentException("qrcodeValueNotFound");
            }
            _dataContext.QREntities.RemoveRange(qrcodeVals);
            await _dataContext.SaveChangesAsync();
            return qrcodeVals.Select(x => x.Id);
        }

        public virtual async Task<QREntity> FindQRcodeAsync(Guid applicationId, Guid referenceId, Guid productTpmId, Guid attributeId)
        {
            // All three GUID strings must each appear somewhere in MetadataContent, in any order.
            // The first untracked match is returned, or null if none.
            return await _dataContext.QREntities.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId   
                                                                                    && x.MetadataContent.Contains(referenceId.ToString())    
                                                                                    && x.MetadataContent.Contains(productTpmId.ToString())  
                                                                                    && x.MetadataContent.Contains(attributeId.ToString()));
        }
    }
}
