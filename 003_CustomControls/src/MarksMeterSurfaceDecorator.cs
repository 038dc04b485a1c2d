/*
 * Draws tick marks and value labels along the meter's arc, then hands off to the wrapped surface,
 * so the inner surface paints over the marks. Marks run from the lower grade to the upper grade in
 * steps of GradesPerMark. Every fifth mark, starting with the first, is longer and thicker and
 * carries a label with the value for that grade.
 */
using System;
using System.Drawing;

namespace CustomControls
{
   
    public class MarksMeterSurfaceDecorator : MeterSurfaceDecorator
    {

        public MarksMeterSurfaceDecorator(MeterSurface decoratedSurface, int gradesPerMark) : base(decoratedSurface)
        {
            // The base constructor has already run, so the grade range of the wrapped surface is
            // available here; a step equal to the whole range is still accepted and gives two
            // marks.
            if (gradesPerMark > (GetUpperGrade() - GetLowerGrade()))
            {
                throw new ArgumentException("Grades per mark should be lower then overall grade range in meter", nameof(gradesPerMark));
            }

            GradesPerMark = gradesPerMark;
        }

        public override void Draw(Graphics g)
        {
            var meterRelatedWidthSize = GetWidth();
            var meterRelatedHeightSize = GetHeight();

            int currGrade = GetLowerGrade();
            int counter = 0;

            while (currGrade <= GetUpperGrade())
            {
                // Example: with range 0 to 90 and 5 grades per mark, marks fall at 0, 5, … 90, and
                // counters 0, 5, 10 and 15 (grades 0, 25, 50 and 75) get long marks and labels.
                int lengthAddition = counter % 5 == 0 ? 6 : 3;
                int width = counter % 5 == 0 ? 2 : 1;
                PointF markStartPoint = GetMeterCalc().GetGradeValuePostition(currGrade, GetCenter(), GetArrowLength() + 3);
                PointF markOutPoint = GetMeterCalc().GetGradeValuePostition(currGrade, GetCenter(), GetArrowLength() + lengthAddition + 3);

                g.DrawLine(new Pen(Color.Black, width), markStartPoint, markOutPoint);

                if (counter % 5 == 0) {
                    PointF numOutPoint = GetMeterCalc().GetGradeValuePostition(currGrade, GetCenter(), GetArrowLength() + lengthAddition + 10);
                    // Moves the label up and left by 10 pixels so the text sits around the point
                    // rather than starting at it.
                    numOutPoint.X-=10;
                    numOutPoint.Y-=10;
                    g.DrawString(((int)GetMeterCalc().GetValueFromGrade(currGrade)).ToString(), new Font("Arial", 8), Brushes.Black, numOutPoint);
                }

                currGrade+= GradesPerMark; 
                counter++;
            }


            decoratedSurface_.Draw(g);
        }

        protected int GradesPerMark { get; set; }

    }
}
