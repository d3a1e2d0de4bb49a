using System;
using System.Xml;
using UnityEngine;
using Xunit;

// Issue 2: the first commit's own readers that every web reply and the GUI's icons rest on.
public class CoreTests
{
	static XmlNode Node(string xml)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		return doc.DocumentElement;
	}

	[Fact]
	public void XmlReadersGiveTheirDefaultsForMissingValues()
	{
		XmlNode node = Node("<result status=\"3\" bad=\"x\" on=\"True\"><level>7</level><exp>no</exp></result>");

		Assert.Equal(3, node.GetAttrInt("status", 0));
		Assert.Equal(9, node.GetAttrInt("missing", 9));
		Assert.Equal(0, node.GetAttrInt("bad", 9));
		Assert.Equal("def", node.GetAttrStr("missing", "def"));
		Assert.True(node.GetAttrBool("on"));
		Assert.False(node.GetAttrBool("missing"));
		Assert.Equal(7, node.GetChildInt("level"));
		Assert.Equal(0, node.GetChildInt("exp"));
		Assert.Equal(string.Empty, node.GetChildStr("missing"));
		Assert.Throws<FormatException>(() => node.GetAttrBool("bad"));
	}

	[Fact]
	public void LoaderCachesTexturesAndGivesNullForAnEmptyName()
	{
		TestWorld.Reset();
		string name = "core_test_" + Guid.NewGuid().ToString("N");

		Texture2D texture = Loader.GetTexture(name);
		Assert.NotNull(texture);
		Assert.Same(texture, Loader.GetTexture(name));
		Assert.Null(Loader.GetTexture(string.Empty));
	}

	[Fact]
	public void ServerDatesAreReadAsUtc()
	{
		DateTime date = Helper.ParseUTCDate("2024-03-01T10:00:00Z");

		Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), date);
		Assert.Equal(DateTimeKind.Utc, date.Kind);
	}
}
