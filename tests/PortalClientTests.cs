/*
 * Checks the portal client's parsing and encryption without any network. SolraLio.Init fills the
 * shared static User and Setting, JSON.Parse reads the reply envelope, AES and UserSecret make
 * round trips, and ScoreAction turns result arrays into Gamer and GameLeader lists. Because Init
 * writes static state, the second half of the first test relies on its first half having run.
 */
using System.Collections;
using MelbeTix;
using Xunit;

// The portal client's own parsing and encryption, as the game calls them.
public class PortalClientTests
{
	/// <summary>
	/// A user id of 7 and different TCP and UDP ports, so each assert can tell that its field
	/// landed where expected.
	/// </summary>
	const string Config = "{\"user\":{\"id\":7,\"name\":\"pilot\",\"iconUrl\":\"\"},\"setting\":{\"basePath\":\"http://portal.test/\",\"eventServerIp\":\"127.0.0.1\",\"eventServerTcpPort\":8080,\"eventServerUdpPort\":8006,\"socialNetwork\":\"\"}}";

	[Fact]
	public void InitFillsUserAndSettingAndTextThatIsNoJsonLeavesThem()
	{
		Assert.True(SolraLio.Init(Config));
		Assert.Equal(7, SolraLio.User.Id);
		Assert.Equal("pilot", SolraLio.User.Name);
		Assert.Equal("http://portal.test/", SolraLio.Setting.BasePath);
		Assert.Equal(8006, SolraLio.Setting.EventServerUdpPort);

		// Text that is not JSON makes Init return false and keeps the values from the earlier
		// successful call, which the next two asserts read back.
		Assert.False(SolraLio.Init("<html>not found</html>"));
		Assert.Equal("pilot", SolraLio.User.Name);
		Assert.Equal(8080, SolraLio.Setting.EventServerTcpPort);
	}

	[Fact]
	public void ParseReadsTheEnvelopeAndGivesNullForOtherText()
	{
		JSON reply = JSON.Parse("{\"success\":false,\"result\":null,\"errorMessage\":\"Invalid user info\",\"errorCode\":\"E1\"}");
		Assert.False(reply.Success);
		Assert.Equal("Invalid user info", reply.ErrorMessage);
		Assert.Equal("E1", reply.ErrorCode);
		Assert.Null(JSON.Parse("Service Unavailable"));
		Assert.Null(JSON.Parse(""));
	}

	[Fact]
	public void AesRoundTripsAPayloadOfSeveralBlocksAndTheSecretSurvivesIt()
	{
		// The 500 filler characters make the plaintext span several cipher blocks, and the
		// accented character makes the encoding multi-byte.
		string payload = "{\"user\":" + new string('x', 500) + "\"é\"}";
		Assert.Equal(payload, AES.Decrypt(AES.Encrypt(payload)));

		UserSecret secret = UserSecret.Parse("{\"sessionId\":\"0123456789abcdef0123456789abcdef\",\"password\":\"token-42\"}");
		UserSecret back = UserSecret.Parse(AES.Decrypt(UserSecret.Encrypt(secret)));
		Assert.Equal(secret.SessionId, back.SessionId);
		Assert.Equal(secret.Password, back.Password);
		// A secret without a password parses to null.
		Assert.Null(UserSecret.Parse("{\"sessionId\":\"s\"}"));
	}

	[Fact]
	public void TopGamersAndLeadersAreReadFromTheirReplies()
	{
		ArrayList gamers = ScoreAction.ParseGamers("{\"success\":true,\"result\":[{\"name\":\"pilot\",\"score\":4163},{\"name\":\"gunner\",\"score\":900.5}]}");
		Assert.Equal(2, gamers.Count);
		Assert.Equal("gunner", ((Gamer)gamers[1]).Name);
		// 900.5 shows that scores are read as floats and not truncated.
		Assert.Equal(900.5f, ((Gamer)gamers[1]).Score);

		ArrayList leaders = ScoreAction.ParseGameLeaders("{\"success\":true,\"result\":[{\"id\":3,\"scoreSum\":5063,\"winSum\":2,\"user\":{\"id\":1,\"name\":\"pilot\"}}]}");
		GameLeader leader = (GameLeader)Assert.Single(leaders);
		Assert.Equal(5063f, leader.ScoreSum);
		Assert.Equal(2, leader.WinSum);
		Assert.Equal("pilot", leader.User.Name);

		// A failed reply that has no result gives an empty list, not null.
		Assert.Empty(ScoreAction.ParseGamers("{\"success\":false,\"errorMessage\":\"no game\"}"));
	}
}
