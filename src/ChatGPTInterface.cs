/*
 * Sends one user prompt to the OpenAI chat completion endpoint with a fixed system prompt and
 * returns the text of the first reply, logging each step to the Unity console. Every call builds a
 * fresh service through GetService.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using OpenAI.GPT3.Managers;
using OpenAI.GPT3.ObjectModels.RequestModels;
using OpenAI.GPT3.ObjectModels;
using System.Threading.Tasks;
using System.Linq;
using OpenAI.GPT3;
using OpenAI.GPT3.ObjectModels.SharedModels;
using OpenAI.GPT3.Interfaces;


// this is for GPT3.5 Turbo, which is what we need

public class ChatGPTInterface
{
    public static async Task<string> GetCompletion(string s)
    {
        
        Debug.Log("Beginning Completion");
        
        
        IChatCompletionService completionService = GetService().ChatCompletion;
        var completionResult = await completionService.CreateCompletion(new ChatCompletionCreateRequest
        {
            Messages = new List<ChatMessage>
            {
                ChatMessage.FromSystem("You are a helpful assistant."),
                ChatMessage.FromUser(s)

            },
            Model = Models.ChatGpt3_5Turbo,
            MaxTokens = 1000
        });
        // A failed request throws nothing here; the caller gets the fixed string "Not completed"
        // instead.
        if (completionResult.Successful)
            {
            Debug.Log("Received response: " + completionResult.Choices.First().Message.Content);
            // Only the first choice is read, and the request caps the reply at 1000 tokens.
            return completionResult.Choices.First().Message.Content;
        }
        else
        {
            Debug.Log($"Not completed: {completionResult}");

            return "Not completed";
        }
        

    }

    /// <summary>
    /// Builds a new OpenAIService with the configured key on each call; nothing is cached.
    /// </summary>
    public static OpenAIService GetService()
    {
        return new OpenAI.GPT3.Managers.OpenAIService(
            new OpenAiOptions
            {
                ApiKey = "YOUR_OPENAI_API_KEY"
            });
    }
}
