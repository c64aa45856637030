/*
 * Checks that three things agree: the shell's route table, the navigation items declared in
 * MainWindow.xaml and the zh-TW resources. ShellPageRoutes.All is the reference list. Each tag
 * must look up its own Page type, and the XAML items must carry the same tags in the same order.
 * Every tag must also have a translated label.
 */
using System.Globalization;
using System.Xml.Linq;
using DradeRen.WinUI.Localization;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Shell;

public sealed class ShellPageRoutesTests
{
    [Fact]
    public void EveryRouteResolvesToItsPageAndRunIsFirst()
    {
        Assert.Equal("run", ShellPageRoutes.All[0].Tag);
        foreach (ShellPageRoute route in ShellPageRoutes.All)
        {
            Assert.True(ShellPageRoutes.TryGetPageType(route.Tag, out Type pageType));
            Assert.Same(route.PageType, pageType);
            Assert.True(typeof(Page).IsAssignableFrom(pageType), route.Tag);
        }
    }

    [Theory]
    [InlineData("Run")]
    [InlineData("RUN")]
    [InlineData(" run")]
    [InlineData("")]
    [InlineData("evidence")]
    public void LookupIsOrdinalAndCaseSensitiveAndAMissReturnsFalse(string tag)
    {
        Assert.False(ShellPageRoutes.TryGetPageType(tag, out Type pageType));
        // A miss still sets the out value, to typeof(object), rather than leaving it null.
        Assert.Equal(typeof(object), pageType);
    }

    [Fact]
    public void NavigationItemsInMainWindowXamlFollowTheRouteTable()
    {
        // This namespace is needed because x:Name is an attribute in the XAML namespace, not a
        // plain Name attribute.
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        XElement navigation = XDocument.Load(FindSource("MainWindow.xaml")).Descendants()
            .Single(element => (string?)element.Attribute(x + "Name") == "ShellNavigation");

        IEnumerable<string?> tags = navigation.Elements().Select(item => (string?)item.Attribute("Tag"));

        // This is a sequence comparison, so an extra, missing or reordered item fails, and a child
        // without a Tag contributes null.
        Assert.Equal(ShellPageRoutes.All.Select(route => route.Tag), tags);
    }

    [Fact]
    public void TraditionalChineseResourcesLabelEveryRoute()
    {
        CultureInfo previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("zh-TW");
        try
        {
            foreach (ShellPageRoute route in ShellPageRoutes.All)
            {
                string key = "ShellNavigation." + route.Tag + ".Content";
                // LocalizedStrings.Get returns the fallback when it finds no resource, so a result
                // different from DisplayName proves a zh-TW entry exists for that key.
                Assert.NotEqual(route.DisplayName, LocalizedStrings.Get(key, route.DisplayName));
            }
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }

    private static string FindSource(string fileName)
    {
        // Walks up the parents of the test output folder until one holds 001_DradeRenWinUI/src, so
        // the lookup works at any output depth. Reaching the root throws FileNotFoundException.
        for (DirectoryInfo? directory = new(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            string path = Path.Combine(directory.FullName, "001_DradeRenWinUI", "src", fileName);
            if (File.Exists(path))
            {
                return path;
            }
        }

        throw new FileNotFoundException(fileName);
    }
}
