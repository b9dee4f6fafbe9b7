-- SQL Server: the page views by link that ArticleExtendRepository reads through
-- [dbo].[GetArticlePageViewUrl]. @Urls holds the links joined by commas; one row comes back for
-- each link that the table knows.
IF OBJECT_ID(N'[dbo].[ArticlePageViews]', N'U') IS NULL
    CREATE TABLE [dbo].[ArticlePageViews]
    (
        [Uri] NVARCHAR(450) NOT NULL PRIMARY KEY,
        [PageView] INT NOT NULL DEFAULT 0
    );
GO

CREATE OR ALTER PROCEDURE [dbo].[GetArticlePageViewUrl]
    @Urls NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [pv].[Uri], [pv].[PageView]
    FROM [dbo].[ArticlePageViews] AS [pv]
    INNER JOIN STRING_SPLIT(@Urls, ',') AS [link] ON [link].[value] = [pv].[Uri];
END
GO
