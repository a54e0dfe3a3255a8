// Stand-in for Google.Apis.Sheets.v4 (not served): the Sheets service with the one request the
// program sends, spreadsheets.values.append, built on the served Google.Apis core.
using System.Collections.Generic;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Discovery;
using Google.Apis.Util;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public SheetsService(Initializer initializer) : base(initializer)
        {
            Spreadsheets = new SpreadsheetsResource(this);
        }

        public override string Name => "sheets";

        public override string BaseUri => BaseUriOverride ?? "https://sheets.googleapis.com/";

        public override string BasePath => "";

        public override IList<string> Features => new string[0];

        public virtual SpreadsheetsResource Spreadsheets { get; }
    }

    public class SpreadsheetsResource
    {
        public SpreadsheetsResource(SheetsService service)
        {
            Values = new ValuesResource(service);
        }

        public virtual ValuesResource Values { get; }

        public class ValuesResource
        {
            private readonly SheetsService _service;

            public ValuesResource(SheetsService service) => _service = service;

            public virtual AppendRequest Append(ValueRange body, string spreadsheetId, string range)
                => new AppendRequest(_service, body, spreadsheetId, range);

            public class AppendRequest : ClientServiceRequest<AppendValuesResponse>
            {
                private readonly ValueRange _body;

                public AppendRequest(IClientService service, ValueRange body, string spreadsheetId, string range) : base(service)
                {
                    _body = body;
                    SpreadsheetId = spreadsheetId;
                    Range = range;
                    InitParameters();
                }

                public enum ValueInputOptionEnum { [StringValue("INPUT_VALUE_OPTION_UNSPECIFIED")] INPUTVALUEOPTIONUNSPECIFIED, RAW, [StringValue("USER_ENTERED")] USERENTERED }

                public enum InsertDataOptionEnum { OVERWRITE, [StringValue("INSERT_ROWS")] INSERTROWS }

                [RequestParameter("spreadsheetId", RequestParameterType.Path)]
                public virtual string SpreadsheetId { get; private set; }

                [RequestParameter("range", RequestParameterType.Path)]
                public virtual string Range { get; private set; }

                [RequestParameter("valueInputOption", RequestParameterType.Query)]
                public virtual ValueInputOptionEnum? ValueInputOption { get; set; }

                [RequestParameter("insertDataOption", RequestParameterType.Query)]
                public virtual InsertDataOptionEnum? InsertDataOption { get; set; }

                public override string MethodName => "append";

                public override string HttpMethod => "POST";

                public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values/{range}:append";

                protected override object GetBody() => _body;

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("spreadsheetId", new Parameter { Name = "spreadsheetId", IsRequired = true, ParameterType = "path" });
                    RequestParameters.Add("range", new Parameter { Name = "range", IsRequired = true, ParameterType = "path" });
                    RequestParameters.Add("valueInputOption", new Parameter { Name = "valueInputOption", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("insertDataOption", new Parameter { Name = "insertDataOption", IsRequired = false, ParameterType = "query" });
                }
            }
        }
    }
}

namespace Google.Apis.Sheets.v4.Data
{
    public class ValueRange : IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("range")]
        public virtual string Range { get; set; }

        [Newtonsoft.Json.JsonProperty("values")]
        public virtual IList<IList<object>> Values { get; set; }

        public virtual string ETag { get; set; }
    }

    public class AppendValuesResponse : IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("spreadsheetId")]
        public virtual string SpreadsheetId { get; set; }

        [Newtonsoft.Json.JsonProperty("tableRange")]
        public virtual string TableRange { get; set; }

        public virtual string ETag { get; set; }
    }
}
