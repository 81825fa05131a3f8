/*
 * Tests the rules under the network jobs: ChargingProgrammingSchedulesViewModel's static checks on
 * time ranges, the week and day schedule objects, and RfidService.CheckRfid. The RFID tests build
 * each service through Service, with an in-memory IRfidResource holding two card lists, a
 * connection that can be set offline, a new cache folder per call and the app's AutoMapper
 * configuration. CheckRfid's outcome follows from which list holds the card: the network list
 * gives DuplicateError, no known card gives NewRfid, a known card with no owner or a member owner
 * gives IsRegistered, and any other owner gives CompatibilityError. Offline, the check throws
 * ConnectivityException.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.Features.Network.Configurations;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.AutoMapper;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services;
using Xunit;

namespace prilalin.lorremex.Tests;

/// <summary>
/// Rules the network jobs rest on: the charging-programming ranges (schedules page of 001 and the
/// week of common) and the check of a new RFID card (RfidService). The supply power limits are in
/// ServicesTests.
/// </summary>
public class NetworkRulesTests
{
    /// <summary>
    /// Eight and Ten form the existing range, 08:00 to 10:00, used by the overlap and schedule
    /// tests.
    /// </summary>
    private static readonly TimeSpan Eight = TimeSpan.FromHours(8);
    private static readonly TimeSpan Ten = TimeSpan.FromHours(10);

    /// <summary>
    /// Against 08:00 to 10:00, a new range is allowed only if it ends before 08:00 or starts after
    /// 10:00; sharing an endpoint counts as a clash.
    /// </summary>
    [Theory]
    [InlineData("10:00", "11:00", false)] // touches the end
    [InlineData("06:00", "08:00", false)] // touches the start
    [InlineData("07:00", "12:00", false)] // encloses it
    [InlineData("09:00", "09:30", false)] // inside it
    [InlineData("06:00", "07:00", true)]
    [InlineData("10:30", "11:00", true)]
    public void ANewRangeMayNotTouchOrOverlapAnExistingOne(string start, string end, bool allowed)
    {
        // The existing range is passed first, then the new one.
        Assert.Equal(allowed, ChargingProgrammingSchedulesViewModel.VerifyRangesTimeOverlapping(
            Eight, Ten, TimeSpan.Parse(start), TimeSpan.Parse(end)));
    }

    /// <summary>
    /// The end must be strictly after the start: 08:00 to 08:00 fails, and 22:00 to 00:00 fails
    /// because midnight counts as 00:00, not the end of the day.
    /// </summary>
    [Theory]
    [InlineData("08:00", "10:00", true)]
    [InlineData("00:00", "23:59", true)]
    [InlineData("10:00", "08:00", false)]
    [InlineData("08:00", "08:00", false)]
    [InlineData("22:00", "00:00", false)]
    [InlineData("08:00", null, false)]
    public void ARangeEndsAfterItsStartAndBeforeMidnight(string start, string end, bool valid)
    {
        // A null end, or start, is passed on as null and makes the range invalid.
        Assert.Equal(valid, ChargingProgrammingSchedulesViewModel.IsRangeValid(
            start == null ? null : TimeSpan.Parse(start), end == null ? null : TimeSpan.Parse(end)));
    }

    [Fact]
    public void OnlyDaysWithAFirstRangeAreActiveAndEachCompletePairIsOneEcoSchedule()
    {
        // Monday has two pairs, Friday one, and Sunday only its second pair.
        var week = new WeekSchedulesDto();
        week[DayOfWeek.Monday] = new ScheduleDto { Day = DayOfWeek.Monday, Start1 = Eight, End1 = Ten, Start2 = TimeSpan.FromHours(14), End2 = TimeSpan.FromHours(16) };
        week[DayOfWeek.Friday] = new ScheduleDto { Day = DayOfWeek.Friday, Start1 = Eight, End1 = Ten };
        week[DayOfWeek.Sunday] = new ScheduleDto { Day = DayOfWeek.Sunday, Start2 = Eight, End2 = Ten };

        // Active days come back in week order, Monday before Friday, and Sunday is left out
        // because its first pair is empty.
        Assert.Equal([DayOfWeek.Monday, DayOfWeek.Friday], week.GetActiveSchedules().Select(x => x.Day));
        Assert.True(week.HasAnySchedule());
        // Sunday's second pair counts as an eco range although the day is not active.
        Assert.Equal(
            [(DayOfWeek.Monday, Eight), (DayOfWeek.Monday, TimeSpan.FromHours(14)), (DayOfWeek.Friday, Eight), (DayOfWeek.Sunday, Eight)],
            week.GetActiveEcoSchedules().Select(x => (x.Day, x.Start)));
    }

    [Fact]
    public void AnEmptyWeekHasNoSchedule()
    {
        var week = new WeekSchedulesDto();

        // A new WeekSchedulesDto has no day with a first range.
        Assert.Empty(week.GetActiveSchedules());
        Assert.False(week.HasAnySchedule());
    }

    [Fact]
    public void RangesAreOrderedByStartAsWholePairs()
    {
        // Pairs are sorted by start and each end moves with its start: 18-20, 8-10, 12-13 becomes
        // 8-10, 12-13, 18-20.
        var day = new ScheduleDto
        {
            Start1 = TimeSpan.FromHours(18), End1 = TimeSpan.FromHours(20),
            Start2 = Eight, End2 = Ten,
            Start3 = TimeSpan.FromHours(12), End3 = TimeSpan.FromHours(13)
        }.Ordered();

        Assert.Equal((Eight, Ten), (day.Start1, day.End1));
        Assert.Equal((TimeSpan.FromHours(12), TimeSpan.FromHours(13)), (day.Start2, day.End2));
        Assert.Equal((TimeSpan.FromHours(18), TimeSpan.FromHours(20)), (day.Start3, day.End3));
        // The label writes each pair as start-end with no leading zero on the hour and joins the
        // pairs with commas.
        Assert.Equal("8:00-10:00,12:00-13:00,18:00-20:00", day.IntervalsLabel);
    }

    [Fact]
    public async Task ACardAlreadyInTheNetworkIsADuplicate()
    {
        var rfids = new Rfids();
        // The card is both in the network's list and known to the backend; the network list
        // decides it.
        rfids.Network.Add(Card("AB12", "user@example.com"));
        rfids.Known.Add(Card("AB12", "user@example.com"));

        var result = await Service(rfids).CheckRfid("AB12", "net-1", Members("user@example.com"));

        // A duplicate comes back with no card.
        Assert.Equal(RfidResultCode.DuplicateError, result.ResultCode);
        Assert.Null(result.Rfid);
    }

    [Fact]
    public async Task AnUnknownCardIsNew()
    {
        // With no known card, GetRfid throws NotFoundException and the check reports a new card
        // carrying the typed serial.
        var result = await Service(new Rfids()).CheckRfid("CD34", "net-1", Members("user@example.com"));

        Assert.Equal(RfidResultCode.NewRfid, result.ResultCode);
        Assert.Equal("CD34", result.Rfid.SerialNumber);
    }

    /// <summary>
    /// An empty owner and a member's address both lead to registration.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("user@example.com")]
    public async Task AFreeCardOrOneOfAMemberIsRegistered(string owner)
    {
        var rfids = new Rfids();
        rfids.Known.Add(Card("EF56", owner));

        var result = await Service(rfids).CheckRfid("EF56", "net-1", Members("user@example.com", "admin@example.com"));

        Assert.Equal(RfidResultCode.IsRegistered, result.ResultCode);
        // The returned card keeps the backend's serial, name and owner.
        Assert.Equal(("EF56", "Card EF56", owner), (result.Rfid.SerialNumber, result.Rfid.Name, result.Rfid.AssociatedUser));
    }

    [Fact]
    public async Task ACardOfSomeoneOutsideTheNetworkIsIncompatible()
    {
        var rfids = new Rfids();
        rfids.Known.Add(Card("GH78", "stranger@example.com"));

        // The owner is known to the backend but is not among the network's members.
        var result = await Service(rfids).CheckRfid("GH78", "net-1", Members("user@example.com"));

        Assert.Equal(RfidResultCode.CompatibilityError, result.ResultCode);
    }

    [Fact]
    public async Task CardsAreCheckedOnlyOnline()
    {
        await Assert.ThrowsAsync<ConnectivityException>(() =>
            Service(new Rfids(), offline: true).CheckRfid("AB12", "net-1", Members("user@example.com")));
    }

    /// <summary>
    /// Each call gets a fresh cache folder named with a new Guid, so no test sees another's cached
    /// cards.
    /// </summary>
    private static RfidService Service(Rfids rfids, bool offline = false) =>
        new(rfids, new Connection(offline), new CacheRepository(Path.Combine(Path.GetTempPath(), "rfid-tests-" + Guid.NewGuid())),
            AutoMapperConfig.BuildMapper(), null);

    /// <summary>
    /// Every card is created by the same user, and its name is derived from its serial.
    /// </summary>
    private static RFIDResponseContract Card(string serial, string owner) =>
        new() { SerialNumber = serial, Name = $"Card {serial}", CreateUser = "admin@example.com", AssociatedUser = owner };

    /// <summary>
    /// All members are base members, and only their email addresses differ.
    /// </summary>
    private static List<MemberDto> Members(params string[] emails) =>
        emails.Select(e => new MemberDto { Role = MemberRole.BaseMember, User = new UserDto { Email = e } }).ToList();

    /// <summary>
    /// The primary-constructor parameter is the connection state; DisconnectFromServer sets it, and
    /// IsDisconnected reads it.
    /// </summary>
    private sealed class Connection(bool offline) : IConnectionService
    {
        public void DisconnectFromServer() => offline = true;

        public bool IsDisconnected() => offline;
    }

    /// <summary>
    /// The backend's card lists: the cards of the network and every card it knows. Only the two
    /// reads that the check makes are answered.
    /// </summary>
    private sealed class Rfids : IRfidResource
    {
        public List<RFIDResponseContract> Network { get; } = [];
        public List<RFIDResponseContract> Known { get; } = [];

        public Task<IEnumerable<RFIDResponseContract>> GetNetworkRfids(string networkUid) =>
            Task.FromResult<IEnumerable<RFIDResponseContract>>(Network);

        /// <summary>
        /// Returns the first known card with the serial, or throws NotFoundException, which
        /// CheckRfid must turn into a new-card result.
        /// </summary>
        public Task<RFIDResponseContract> GetRfid(string serialNumber) =>
            Known.FirstOrDefault(x => x.SerialNumber == serialNumber) is { } card
                ? Task.FromResult(card)
                : throw new NotFoundException("RFID not found", []);

        /// <summary>
        /// The remaining reads and writes throw NotSupportedException, so a check that called any
        /// of them would fail its test.
        /// </summary>
        public Task<IEnumerable<RFIDResponseContract>> GetEvseRfids(string serialNumber) => throw new NotSupportedException();
        public Task<IEnumerable<RFIDResponseContract>> GetUserRfids(string userEmail) => throw new NotSupportedException();
        public Task<IEnumerable<RFIDResponseContract>> GetUserWallboxRfids(string userEmail, string wallBoxSerialNumber) => throw new NotSupportedException();
        public Task<IEnumerable<RFIDResponseContract>> GetUserNetworkRfids(string networkUid, string userEmail) => throw new NotSupportedException();
        public Task<string[]> GetRfidEvses(string networkUid, string serial) => throw new NotSupportedException();
        public Task<IEnumerable<DeviceProfileContract>> GetRfidSupportedDeviceProfilesAsync() => throw new NotSupportedException();
        public Task DeleteRfid(string networkUid, string rfidSerialNumber) => throw new NotSupportedException();
        public Task RemoveEvseFromRfid(string rfidSerial, string evseSerialNumber) => throw new NotSupportedException();
        public Task CreateRfid(string networkUid, RFIDContract rfidContract) => throw new NotSupportedException();
        public Task UpdateRfid(string rfidSerial, UpdateRFIDRequest updateRfidRequest) => throw new NotSupportedException();
        public Task AddEvseToRfid(string rfidSerial, AddEvseToRfidRequestContract rfidEvseRequest) => throw new NotSupportedException();
    }
}
