using GALREVAN.QRService.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.QRService.DB
{
    /// <summary>The QR service's data; the caller hands in the provider through the options.</summary>
    public class QRServiceDbContext : DbContext
    {
        public QRServiceDbContext(DbContextOptions<QRServiceDbContext> options) : base(options)
        {
        }

        public DbSet<QREntity> QREntities { get; set; }
        public DbSet<QrLotEntity> QrLotEntities { get; set; }
    }
}
