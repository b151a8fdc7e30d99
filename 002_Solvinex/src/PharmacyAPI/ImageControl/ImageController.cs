using PharmacyAPI;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PharmacyAPI.ImageControl
{
    public abstract class ImageController
    {
        private Dictionary<string, string> patientInfoDictionary;
        private Bitmap[] billImages;

        /// <summary>
        /// The font size
        /// </summary>
        protected int FontSize { get; set; } = 20;

        private List<Graphics> graphics = new List<Graphics>();

        /// <summary>
        /// CSV 형태의 text, 계약에 관련된 정보가 들어있다.
        /// 양식 보기
        /// </summary>
        protected abstract string Csv { get; }

        /// <summary>
        /// ImageController를 wire에서 생성할 때 사용
        /// </summary>
        /// <param name="patientInfoDictionary"></param>
        /// <param name="billImages"></param>
        public ImageController (Dictionary<string, string> patientInfoDictionary, params Bitmap[] billImages)
        {
            this.patientInfoDictionary = patientInfoDictionary;
            this.billImages = billImages;
        }
        
        protected string CompanyName
        {
            get { return this.GetType().Name; }
        }

        protected int TotalPageNumber
        {
            get
            {
                return this.billImages.Length;
            }
        }

        public Bitmap[] MakeClaimImage()
        {
            makeTwoDigitsForYear();
            ReadCSV();
            return billImages;
        }

        private void ReadCSV()
        {
            string[] lines = Csv.Split(new string[1] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < billImages.Length; i++)
            {
                graphics.Add(Graphics.FromImage(billImages[i]));
            }

            PointF location = new PointF();
            foreach (string line in lines)
            {
                string[] token = line.Split(',');
                location.X = int.Parse(token[1]); //가로값
                location.Y = int.Parse(token[2]); //세로값
                int pageNumber = int.Parse(token[3]);
                int fontSize = this.FontSize;
                if (token.Length > 4 && token[4].Length > 0)
                {
                    fontSize = int.Parse(token[4]);
                }

                writeString(token[0], location, pageNumber, fontSize);
            }
            
            foreach (var graphic in graphics)
            {
                graphic.Dispose();
            }
            graphics.Clear();
        }

        void writeString(string key, PointF loacation, int pageNumber, int fontSize)
        {
            if(patientInfoDictionary.ContainsKey(key))
            using (Font font = new Font("맑은 고딕", fontSize, FontStyle.Bold))
            graphics[pageNumber].DrawString(patientInfoDictionary[key],
                        font,
                        Brushes.Black, loacation);
        }

    /// <summary>
    /// 제공되는 key값을 단일 문자 배열로 분리해서 patientInfo에 추가한다.
    /// 사용예 : birth[0], birth[1] ..
    /// </summary>
    /// <param name="key">patientInfo의 key값</param>
    internal void divideAll(string key)
    {
      // 앞뒤의 “-”는 일단 제거
      string answer = patientInfoDictionary[key].Trim('-');
      for (var i = 0; i < answer.Length; i++)
      {
        patientInfoDictionary.Add(key + "[" + i + "]", answer[i].ToString());
      }
    }
 
    internal void SplitEveryBar(string key)
    {
      string[] raw = patientInfoDictionary[key].Split ('-');
      for (var i = 0; i < raw.Length; i++)
      {
        patientInfoDictionary.Add(key + "[" + i + "]", raw[i].ToString ());
      }
    }
 
    /// <summary>
    /// 년도(yyyy)에서 뒤 두 자리 yy를 뽑아낸다.
    /// 사용방식 : yy라는 key로 년도 뒤 두글자가 들어있다.
    /// </summary>
    internal void makeTwoDigitsForYear()
    {
      string answer = patientInfoDictionary["year"];
      patientInfoDictionary["yy"] = answer[2].ToString () + answer[3].ToString ();
    }
 
    /// <summary>
    /// patientInfoDictionary에 추가한다.
    /// </summary>
    /// <param name="id">고유 ID</param>
    /// <param name="value">value 값</param>
    internal void addElement(string id, string value)
    {
      patientInfoDictionary.Add(id, value);
    }
 
    /// <summary>
    /// 채워진 이미지 폴더를 만들어서 이미지를 해당 폴더에 제공한다.
    /// </summary>
    /// <param name="path">이미지가 들어갈 폴더 문자열 (끝에 \ 붙여야함 , 없으면 폴더 새로 만들어진다. 현재 디렉토리를 중심으로 만들어진다.) 예 : FilledImage\</param>
    public void makeClaimImageFile(string path)
    {
      CheckImageDirectory(path);
 
      MakeClaimImage ();
      for (var i = 0; i < billImages.Length; i++)
      {
        billImages[i].Save(string.Format("{0}filledImage_{1}_{2}.jpg", path, CompanyName, i));
        billImages[i].Dispose ();
      }
    }
 
    /// <summary>
    /// 폴더 유효성 검사를 한 뒤 있으면 폴더 안을 초기화하고 없으면 새로 만든다.
    /// </summary>
    /// <param name="path">폴더 경로, 끝은 \로 끝남</param>
    private void CheckImageDirectory(string path)
    {
      // 디렉토리 있는지 판단
      if(System.IO.Directory.Exists(path))
      {
        // 기존 파일 지우기
        string[] files = System.IO.Directory.GetFiles(path);
        Array.ForEach<string>(files, x => { System.IO.File.Delete(x);});
      }
      else
      {
        // 디렉토리 만들기
        System.IO.Directory.CreateDirectory(path);
      }
    }
 
    /// <summary>
    /// 편의를 위해 멀티형식으로 만든 회사 csv를 예쁘게 보여주기 위해 만든 함수 (샘플 용도)
    /// </summary>
    protected virtual void AdjustCsv()
    {
      //Do nothing
    }
  }
}
