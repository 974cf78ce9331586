/*
 * Exercises QrLotRepository on a fresh store, with a new repository and context for every call so
 * each read sees only saved data. The first test follows one set of lots through update,
 * filtering, text search, paging and deletion. The second checks that lots of another application
 * stay out of reach and that saving with an unused Id inserts.
 */
using GALREVAN.Framework.Business;
using GALREVAN.QRService.Business;
using GALREVAN.QRService.Entities;
using GALREVAN.QRService.Models;

namespace GALREVAN.QRService.Tests;

public sealed class QrLotRepositoryTests : IDisposable
{
    private readonly Db _db = new();
    private readonly Guid _app = Guid.NewGuid();
    private readonly RequestUser _actor = new() { UserId = Guid.NewGuid() };

    public void Dispose() => _db.Dispose();

    private QrLotRepository Repository() => new(_db.NewContext());

    [Fact]
    public async Task LotsAreSavedListedFoundAndDeleted()
    {
        var alpha = await Repository().SaveAsync(_app, new QrLotEntity { Name = "alpha", IsPublish = true }, _actor);
        var beta = await Repository().SaveAsync(_app, new QrLotEntity { Name = "beta", Description = "Second lot" }, _actor);
        await Repository().SaveAsync(Guid.NewGuid(), new QrLotEntity { Name = "alpha of another application", IsPublish = true }, _actor);
        Assert.NotEqual(Guid.Empty, alpha.Id);
        Assert.Equal(_actor.UserId, alpha.LastModifiedByUserId);

        // Saving with an existing Id updates it; CreatedOnDate must survive, while Name and
        // NumberOfStamp change.
        await Repository().SaveAsync(_app, new QrLotEntity { Id = alpha.Id, Name = "alpha 2", IsPublish = true, NumberOfStamp = 5 }, _actor);
        var found = await Repository().FindAsync(_app, alpha.Id);
        Assert.Equal(("alpha 2", 5, alpha.CreatedOnDate), (found.Name, found.NumberOfStamp, found.CreatedOnDate));

        Assert.Equal(alpha.Id, Assert.Single((await Repository().GetAllAsync(_app, new QrLotQueryModel { IsPublish = true })).Content).Id);
        // Any one term is enough to match, and "second" matching "Second lot" shows the search
        // ignores case.
        var searched = await Repository().GetAllAsync(_app, new QrLotQueryModel { ListTextSearch = new() { "nothing", "second" } });
        Assert.Equal(beta.Id, Assert.Single(searched.Content).Id);
        // "LOT" matches beta's description only, since "alpha 2" has no "lot" in its name.
        Assert.Equal(beta.Id, Assert.Single((await Repository().GetAllAsync(_app, new QrLotQueryModel { FullTextSearch = "LOT" })).Content).Id);
        // Sorted by Name descending, the order is beta then "alpha 2", so page 2 of size 1 holds
        // "alpha 2"; TotalRecords counts 2 because the other application's lot is excluded.
        var page = await Repository().GetAllAsync(_app, new QrLotQueryModel { PageSize = 1, CurrentPage = 2, Sort = "-Name" });
        Assert.Equal((2, "alpha 2"), (page.TotalRecords, Assert.Single(page.Content).Name));

        Assert.Equal(beta.Id, (await Repository().DeleteAsync(_app, beta.Id)).Id);
        // beta is already gone, so only alpha's Id comes back: the result lists deleted Ids, not
        // requested ones.
        Assert.Equal(new[] { alpha.Id }, await Repository().DeleteManyAsync(_app, new[] { alpha.Id, beta.Id }));
        Assert.Empty((await Repository().GetAllAsync(_app, new QrLotQueryModel())).Content);
    }

    [Fact]
    public async Task LotsOfAnotherApplicationAreAbsentAndAnUnknownIdIsInserted()
    {
        var foreign = await Repository().SaveAsync(Guid.NewGuid(), new QrLotEntity { Name = "foreign" }, _actor);
        Assert.Null(await Repository().FindAsync(_app, foreign.Id));
        // DeleteAsync raises an error for an unknown lot, whereas DeleteManyAsync just skips it.
        var error = await Assert.ThrowsAsync<ArgumentException>(() => Repository().DeleteAsync(_app, foreign.Id));
        Assert.Equal("QrLotValueNotFound", error.Message);
        Assert.Empty(await Repository().DeleteManyAsync(_app, new[] { foreign.Id }));

        var id = Guid.NewGuid();
        // An Id that matches no lot is inserted under that Id instead of failing.
        await Repository().SaveAsync(_app, new QrLotEntity { Id = id, Name = "given id" }, _actor);
        Assert.Equal("given id", (await Repository().FindAsync(_app, id)).Name);
    }
}
