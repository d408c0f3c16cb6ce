// Stand-in for the OpenAI.GPT3 client library and the ChatGPT service, which can't be had here. No
// language model either: the reply is a short text computed from the user's message, and a request
// with no user content is answered unsuccessful with an error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OpenAI.GPT3.Interfaces;
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels.SharedModels;

namespace OpenAI.GPT3
{
    public class OpenAiOptions
    {
        public string ApiKey { get; set; }
    }
}

namespace OpenAI.GPT3.ObjectModels
{
    public static class Models
    {
        public const string ChatGpt3_5Turbo = "gpt-3.5-turbo";
    }
}

namespace OpenAI.GPT3.ObjectModels.RequestModels
{
    public class ChatMessage
    {
        public string Role { get; set; }
        public string Content { get; set; }

        public static ChatMessage FromSystem(string content) => new ChatMessage { Role = "system", Content = content };
        public static ChatMessage FromUser(string content) => new ChatMessage { Role = "user", Content = content };
    }

    public class ChatCompletionCreateRequest
    {
        public IList<ChatMessage> Messages { get; set; }
        public string Model { get; set; }
        public int? MaxTokens { get; set; }
    }
}

namespace OpenAI.GPT3.ObjectModels.SharedModels
{
    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class ChatChoiceResponse
    {
        public ChatMessage Message { get; set; }
    }

    public class ChatCompletionCreateResponse
    {
        public List<ChatChoiceResponse> Choices { get; set; } = new List<ChatChoiceResponse>();
        public Error Error { get; set; }
        public bool Successful => Error == null;

        public override string ToString() => Successful ? Choices.First().Message.Content : $"error {Error.Code}: {Error.Message}";
    }
}

namespace OpenAI.GPT3.Interfaces
{
    public interface IChatCompletionService
    {
        Task<ChatCompletionCreateResponse> CreateCompletion(ChatCompletionCreateRequest request);
    }
}

namespace OpenAI.GPT3.Managers
{
    public class OpenAIService : IChatCompletionService
    {
        /// <summary>
        /// The options, API key included, are ignored here; the library's service sends the key
        /// with each request.
        /// </summary>
        public OpenAIService(OpenAiOptions settings) { }

        public IChatCompletionService ChatCompletion => this;

        public Task<ChatCompletionCreateResponse> CreateCompletion(ChatCompletionCreateRequest request)
        {
            var response = new ChatCompletionCreateResponse();
            string prompt = string.Join("\n", request.Messages.Where(m => m.Role == "user").Select(m => m.Content)).Trim();
            if (prompt.Length == 0)
            {
                response.Error = new Error { Code = "invalid_request", Message = "no user message to answer" };
                return Task.FromResult(response);
            }
            // The reply counts what it read and restates the last line, cut short.
            string[] lines = prompt.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // For example, the prompt "hi there\nbye" gives 2 lines, 3 words and the last line
            // "bye". A last line over 100 characters keeps its first 100 plus "...".
            string last = lines[^1].Length > 100 ? lines[^1].Substring(0, 100) + "..." : lines[^1];
            int words = prompt.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            string reply = $"Summary of {lines.Length} lines ({words} words), ending with: {last}";
            response.Choices.Add(new ChatChoiceResponse { Message = new ChatMessage { Role = "assistant", Content = reply } });
            return Task.FromResult(response);
        }
    }
}
