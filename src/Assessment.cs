using System.Collections.Generic;
using System.Linq;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan
{
    /// <summary>
    /// One part as LifeModel judged it. LifeModel.New, Range and Score set the fields; the two read-only values are worked out
    /// from them, so a card and the report can never disagree with the model.
    /// </summary>
    internal sealed class PartResult
    {
        public PartId Id { get; set; }
        public string Name { get; set; }
        public Tone Tone { get; set; }
        public double? Lo { get; set; }
        public double? Hi { get; set; }
        public int Score { get; set; }
        public bool Known { get; set; }
        public string Value { get; set; }
        public string Why { get; set; }
        public bool Replaceable { get; set; }
        public bool PaidFix { get; set; }
        public bool FreeFix { get; set; }
        public bool Urgent { get; set; }

        /// <summary>The middle of the range, which Life and the years-left bars order on: 2 to 6 years gives 4.</summary>
        public double? Mid
        {
            get { return Lo.HasValue && Hi.HasValue ? (Lo.Value + Hi.Value) / 2 : (double?)null; }
        }

        /// <summary>
        /// Null without a range, which is how the report and the chips tell "(replaceable)" and "left" apart from a part
        /// that was never given one, such as free space.
        /// </summary>
        public string RangeText
        {
            get { return Lo.HasValue && Hi.HasValue ? LifeModel.RangeText(Lo.Value, Hi.Value) : null; }
        }
    }

    /// <summary>Everything LifeModel.Assess concluded about one PC.</summary>
    internal sealed class Assessment
    {
        public Assessment()
        {
            Parts = new List<PartResult>();
            Reasons = new List<string>();
        }

        public AgeEstimate Age { get; set; }
        public WindowsRelease Release { get; set; }
        public Win11State Win11 { get; set; }
        public string Win11Note { get; set; }

        public List<PartResult> Parts { get; private set; }

        /// <summary>Null when the part isn't in the list, as the battery of a desktop isn't.</summary>
        public PartResult Part(PartId id)
        {
            return Parts.FirstOrDefault(p => p.Id == id);
        }

        public double? LifeLo { get; set; }
        public double? LifeHi { get; set; }

        public double? LifeMid
        {
            get { return LifeLo.HasValue && LifeHi.HasValue ? (LifeLo.Value + LifeHi.Value) / 2 : (double?)null; }
        }

        public string LifeText
        {
            get { return LifeLo.HasValue && LifeHi.HasValue ? LifeModel.RangeText(LifeLo.Value, LifeHi.Value) : "unknown"; }
        }

        public PartResult Limit { get; set; }
        public PartResult Weakest { get; set; }

        public int? Score { get; set; }

        /// <summary>
        /// The same 65 and 35 limits as every part's tone in LifeModel.Score: 88 is good, 64 fair, 20 poor.
        /// </summary>
        public string ScoreWord
        {
            get { return ScoreTone == Tone.Good ? "Good" : ScoreTone == Tone.Warn ? "Fair" : ScoreTone == Tone.Bad ? "Poor" : "Not enough data"; }
        }

        public Tone ScoreTone
        {
            get { return !Score.HasValue ? Tone.Neutral : Score.Value >= 65 ? Tone.Good : Score.Value >= 35 ? Tone.Warn : Tone.Bad; }
        }

        public Verdict Verdict { get; set; }
        public string Headline { get; set; }
        public string Summary { get; set; }
        public List<string> Reasons { get; private set; }

        /// <summary>The parts worth paying for, in the order of Parts.</summary>
        public List<PartResult> PaidFixes
        {
            get { return Parts.Where(p => p.PaidFix).ToList(); }
        }
    }
}
