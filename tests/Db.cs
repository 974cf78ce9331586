using GALREVAN.QRService.DB;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.QRService.Tests;

/// <summary>
/// One in-memory SQLite database, kept open; each NewContext is a fresh context on it, as a
/// request scope of the back end would give.
/// </summary>
public sealed class Db : IDisposable
{
    private readonly SqliteConnection _connection = new("DataSource=:memory:");

    public Db()
    {
        _connection.Open();
        using var context = NewContext();
        context.Database.EnsureCreated();
    }

    public QRServiceDbContext NewContext() => new(new DbContextOptionsBuilder<QRServiceDbContext>().UseSqlite(_connection).Options);

    public void Dispose() => _connection.Dispose();
}
