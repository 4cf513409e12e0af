/*
 * Course model whose start and end dates map from snake_case JSON fields. Dates formats both as
 * short dates in the current culture and uses placeholder text for a missing one.
 */
using System;
using Newtonsoft.Json;

namespace NorvoTro.Models
{
    public class CanvasCourse
    {
        public string Name { get; set; }
        public string Link { get; set; }
        [JsonProperty("start_at")]
        public DateTime? StartAt { get; set; }
        [JsonProperty("end_at")]
        public DateTime? EndAt { get; set; }

        public string Dates => (StartAt.HasValue ? StartAt.Value.ToShortDateString() : "No start date") + " - " +
                               (EndAt.HasValue ? EndAt.Value.ToShortDateString() : "No end date");
    }
}
