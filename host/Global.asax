<%@ Application Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Diagnostics" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<script runat="server">
    // The host example: seeds the one site of the SharePoint stand-in, writes each list's form pages
    // from one template, and activates the feature, as SharePoint would.
    void Application_Start(object sender, EventArgs e)
    {
        string root = HttpRuntime.AppDomainAppPath;
        Trace.AutoFlush = true;
        Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(root, "App_Data", "sharepoint.log")));

        var owner = new SPUser(1, "i:0#.w|contoso\\owner", "owner@contoso.com", "Site Owner");
        SPWeb web = SPSite.Create("", root, owner).RootWeb;
        web.SiteUsers.Add("i:0#.w|contoso\\alice", "alice@contoso.com", "Alice Smith", "");
        web.SiteUsers.Add("i:0#.w|contoso\\bob", "bob@contoso.com", "Bob Jones", "");
        web.SiteUsers.Add("i:0#.w|contoso\\svc_search", "search@contoso.com", "Search Service", "");
        web.SiteUsers["i:0#.w|contoso\\svc_search"].IsHiddenInUI = true;
        web.SiteUsers.Add("i:0#.f|membership|carol", "carol@partner.example", "Carol Partner", "");
        web.SiteGroups.Add("Site Owners", owner, owner, "");
        web.SiteGroups.Add("Approvers", owner, web.SiteUsers["i:0#.w|contoso\\alice"], "");
        web.SiteGroups.Add("Visitors", owner, web.SiteUsers["i:0#.w|contoso\\bob"], "");

        // A custom list with two content types and several field kinds, one an append-only note.
        SPList requests = web.Lists[web.Lists.Add("Requests", "Requests", SPListTemplateType.GenericList)];
        requests.Fields.Add("Description", SPFieldType.Note, false);
        requests.Fields.Add("History", SPFieldType.Note, false);
        ((SPFieldMultiLineText)requests.Fields.GetFieldByInternalName("History")).AppendOnly = true;
        requests.Fields.Add("Amount", SPFieldType.Number, false);
        requests.Fields.Add("Status", SPFieldType.Choice, false);
        requests.Fields.GetFieldByInternalName("Status").DefaultValue = "New";
        AddContentType(requests, "0x0100B0D3A53BB06A4F3E9B8D1E7F25D0C1A1", "Item", null, "Title");
        AddContentType(requests, "0x0100C7E2B6A8F1D44B8E9A3F1C2D5E6B7A8000B0D3A53BB06A4F3E9B8D1E7F25D0C1A2", "Request", null, "Title", "Description", "History", "Amount", "Status");
        AddItem(requests, 0, "Title", "First item");
        AddItem(requests, 1, "Title", "Laptop", "Description", "A laptop for the new colleague.", "History", "Asked for by Alice.", "Amount", "1200", "Status", "New");

        // A document library with forced check-out, a document set content type and one checked-out file.
        SPList docs = web.Lists[web.Lists.Add("Documents", "Docs", SPListTemplateType.DocumentLibrary)];
        docs.ForceCheckout = true;
        docs.Fields.Add("Category", SPFieldType.Text, false);
        AddContentType(docs, "0x010100C4F1A2B3D4E5F60718293A4B5C6D7E8F", "Document", null, "FileLeafRef", "Title", "Category");
        var documentSet = new SPContentType(new SPContentTypeId("0x0120D520"), docs.ContentTypes, "Document Set");
        AddContentType(docs, "0x0120D52000A1E2F3B4C5D6E7F8091A2B3C4D5E6F70", "Projects", documentSet, "FileLeafRef", "Title", "Category");
        SPListItem report = AddItem(docs, 0, "FileLeafRef", "Report.txt", "Title", "Quarterly report");
        report.CheckedOutTo = owner.LoginName;
        Directory.CreateDirectory(Path.Combine(root, "Docs"));
        File.WriteAllText(Path.Combine(root, "Docs", "Report.txt"), "Quarterly report");

        string template = Path.Combine(root, "App_Data", "FormPage.aspx");
        foreach (SPList list in web.Lists)
        {
            foreach (string url in new[] { list.DefaultNewFormUrl, list.DefaultEditFormUrl, list.DefaultDisplayFormUrl })
            {
                string page = Path.Combine(root, url.TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(page));
                File.Copy(template, page, true);
            }
        }

        new DortaLix.Features.DortaLix.Reg.DortaLixEventReceiver().FeatureActivated(
            new SPFeatureReceiverProperties(new SPFeatureDefinition(Path.Combine(root, "App_Data", "FEATURES", "DortaLix"))));
    }

    static SPContentType AddContentType(SPList list, string id, string name, SPContentType parent, params string[] fields)
    {
        SPContentType ct = list.ContentTypes.Add(new SPContentType(new SPContentTypeId(id), list.ContentTypes, name));
        ct.Parent = parent;
        foreach (string field in fields)
            ct.AddField(list.Fields.GetFieldByInternalName(field));
        return ct;
    }

    static SPListItem AddItem(SPList list, int contentType, params string[] values)
    {
        SPListItem listItem = list.AddItem();
        listItem["ContentTypeId"] = list.ContentTypes[contentType].Id;
        for (int i = 0; i < values.Length; i += 2)
            listItem[values[i]] = values[i + 1];
        listItem.Update();
        return listItem;
    }
</script>
