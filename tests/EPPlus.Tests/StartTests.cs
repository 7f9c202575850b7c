/*
 * Checks parsing of the app's custom URI scheme and the surrogate-aware string helpers in
 * StringUtil. In the scheme, the host number selects the project and the first path segment
 * selects the function. Query parameters carry the IDs and the source of the link.
 */
using EPPlus.Util;
using Xunit;

namespace EPPlus.Tests
{
    public class StartTests
    {
        [Fact]
        public void UriScheme_TopUri_OpensTheTopScreenForTheGallery()
        {
            // Host 1 maps to the Gallery project, and PID gives the article ID.
            const string uri = "com.example.photoplus://1/top?PID=A123";

            Assert.True(PhotoPlusUriScheme.IsPhotoPlusProtocol(uri));
            var scheme = new PhotoPlusUriScheme(uri);
            Assert.Equal(PhotoPlusUriScheme.Function.top, scheme.GetFunction());
            Assert.Equal(PhotoPlusUriScheme.ProjectID.Gallery, scheme.GetProjectID());
            Assert.Equal("A123", scheme.GetArticleId());
        }

        [Fact]
        public void UriScheme_SelectUri_NamesTheCategoryAndSubCategory()
        {
            // Host 2 maps to CreatePlus; the trailing slash after select still yields that
            // function.
            var scheme = new PhotoPlusUriScheme("com.example.photoplus://2/select/?TCA=CARD&SCA=CARD_BIRTHDAY");

            Assert.Equal(PhotoPlusUriScheme.Function.select, scheme.GetFunction());
            Assert.Equal(PhotoPlusUriScheme.ProjectID.CreatePlus, scheme.GetProjectID());
            Assert.Equal("CARD", scheme.GetTopCategoryId());
            Assert.Equal("CARD_BIRTHDAY", scheme.GetSubCategoryId());
        }

        [Fact]
        public void UriScheme_EditUri_NamesTemplateAndPaperSize_AndItsSource()
        {
            // %20 in TID is decoded to a space, and a PID of createplus_internal marks the link as
            // coming from the internal browser.
            var scheme = new PhotoPlusUriScheme("com.example.photoplus://2/edit?TID=T%20001&SID=L&PID=createplus_internal");

            Assert.Equal(PhotoPlusUriScheme.Function.edit, scheme.GetFunction());
            Assert.Equal("T 001", scheme.GetTemplateId());
            Assert.Equal("L", scheme.GetPaperSizeId());
            Assert.Equal(PhotoPlusUriScheme.SchemeSource.CreatePlus_InternalBrowser, scheme.GetSchemeSource());
        }

        [Fact]
        public void UriScheme_RefusesOtherSchemes_AndAnEditUriWithoutIdsCarriesNone()
        {
            Assert.False(PhotoPlusUriScheme.IsPhotoPlusProtocol("https://example.com/edit?TID=T001"));

            // Query keys are matched with their case, so tid is not read; with no PID the source
            // is the external browser.
            var scheme = new PhotoPlusUriScheme("com.example.photoplus://2/edit?tid=T001");
            Assert.Null(scheme.GetTemplateId());
            Assert.Null(scheme.GetPaperSizeId());
            Assert.Equal(PhotoPlusUriScheme.SchemeSource.CreatePlus_ExternalBrowser, scheme.GetSchemeSource());
            // An unknown function falls back to top, and a host that is not a known number gives
            // ProjectID.Other.
            Assert.Equal(PhotoPlusUriScheme.Function.top, new PhotoPlusUriScheme("com.example.photoplus://2/print?TID=T001").GetFunction());
            Assert.Equal(PhotoPlusUriScheme.ProjectID.Other, new PhotoPlusUriScheme("com.example.photoplus://gallery/top").GetProjectID());
        }

        [Fact]
        public void StringUtil_CountsAndCutsASurrogatePairAsOneCharacter()
        {
            // The middle character lies outside the Basic Multilingual Plane and takes two UTF-16
            // code units, so the string has Length 4 but holds three characters.
            const string text = "a\U00020BB7b";

            Assert.Equal(3, StringUtil.GetLength(text));
            Assert.Equal("\U00020BB7", StringUtil.Substring(text, 1, 1));
            // Null counts as zero characters; ConvertSlashPathString turns each backslash into a
            // forward slash.
            Assert.Equal(0, StringUtil.GetLength(null));
            Assert.Equal("C:/photos/a.jpg", StringUtil.ConvertSlashPathString(@"C:\photos\a.jpg"));
        }
    }
}
